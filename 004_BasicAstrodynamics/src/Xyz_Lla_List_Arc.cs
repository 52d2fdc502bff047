/*
 * Holds one target's list of Cartesian_LLA records, together with its catalog number and the
 * span's start and end epochs, in the same form as Xyz_List_Arc. The list is exposed as
 * Xyz_Lla_List, and whenever it has entries, the epoch getters read its first and last records.
 */
using System.Collections.Generic;

namespace Basic_Astrodynamics
{
    /// <summary>
    /// 北斗GEO轨道根数转地心固联系中的轨道位置解算结果
    /// </summary>
    public class Xyz_Lla_List_Arc
    {
        //返回开始时间MJD
        private double start_mjd_utcg = 0;
        //返回结束时间MJD
        private double stop_mjd_utcg = 0;//在UTC-SGI的时刻系统中定义的历元时间
        private int satellite_catalog_number = 0;
        /// <summary>
        /// Starts as an empty list, so Count and the epoch getters work on a default-constructed
        /// instance.
        /// </summary>
        private List<Cartesian_LLA> xyz_list = new List<Cartesian_LLA>();
        /// <summary>
        /// 目标的编码
        /// </summary>
        public int Satellite_Catalog_Number
        {
            set
            {
                satellite_catalog_number = value;
            }
            get
            {
                return satellite_catalog_number;
            }
        }
        /// <summary>
        /// 位置信息的记录数
        /// </summary>
        public int Count
        {
            get
            {
                return xyz_list.Count;
            }
        }
        public List<Cartesian_LLA> Xyz_Lla_List
        {
            set
            {
                xyz_list = value;
            }
            get
            {
                return xyz_list;
            }
        }
        /// <summary>
        /// 结构体属性，返回开始时间，单位是MJD
        /// </summary>
        public double Start_Mjd_UTCG
        {
            set
            {
                start_mjd_utcg = value;
            }
            get
            {
                // While records exist, the first record's Mjd_UTCG replaces the stored value on
                // every read. A value passed to the setter is returned only while the list is
                // empty, for example 60000.0 before any record is added.
                if (Count > 0)
                {
                    start_mjd_utcg = xyz_list[0].Mjd_UTCG;
                }
                return start_mjd_utcg;
            }
        }
        public double Stop_Mjd_UTCG
        {
            set
            {
                stop_mjd_utcg = value;
            }
            get
            {
                if (Count > 0)
                {
                    // Takes the record at index Count - 1, which is the last by position in the
                    // list, not necessarily the latest time.
                    stop_mjd_utcg = xyz_list[Count - 1].Mjd_UTCG;
                }
                return stop_mjd_utcg;
            }
        }
        public Xyz_Lla_List_Arc()
        {
        }
        public Xyz_Lla_List_Arc(int satellite_catalog_number_1, List<Cartesian_LLA> xyz_lla_list_1)
        {
            satellite_catalog_number = satellite_catalog_number_1;
            // Stores the caller's list reference itself rather than a copy, so later edits to it
            // change Count and both epochs.
            xyz_list = xyz_lla_list_1;
        }
    }
}
