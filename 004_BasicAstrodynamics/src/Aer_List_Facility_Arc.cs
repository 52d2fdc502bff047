/*
 * Holds one target's azimuth-elevation-range samples for a facility pass, together with the target
 * number and the pass's start and end epochs. Whenever the sample list has entries, the epoch
 * properties read from it, so the list decides the span rather than the stored fields.
 * Detail_DotsCompare sorts instances of this class by the end epoch.
 */
using System.Collections.Generic;

namespace Basic_Astrodynamics
{
    /// <summary>
    /// 测控站AzimuthElevationRange计算结果;
    /// </summary>
    public class Aer_List_Facility_Arc
    {
        /// <summary>
        /// 返回开始时间MJD
        /// </summary>
        private double start_mjd_utcg = 0;
        /// <summary>
        /// 返回结束时间MJD
        /// </summary>
        private double stop_mjd_utcg = 0;//在UTC-SGI的时刻系统中定义的历元时间
        private int satellite_catalog_number=0;
        /// <summary>
        /// Starts as an empty list, so Count and the epoch getters work on a default-constructed
        /// instance.
        /// </summary>
        private List<AzimuthElevationRange_CGI> aer_list = new List<AzimuthElevationRange_CGI>();

        public Aer_List_Facility_Arc()
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="satellite_catalog_number_1"></param>编号
        /// <param name="aer_list_1"></param>aer列表
        public Aer_List_Facility_Arc(int satellite_catalog_number_1, List<AzimuthElevationRange_CGI> aer_list_1)
        {
            satellite_catalog_number = satellite_catalog_number_1;
            // Keeps the caller's list reference rather than a copy, so later changes the caller
            // makes to that list show up here.
            aer_list = aer_list_1;
        }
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
        /// 高低角信息的记录数
        /// </summary>
        public int Count
        {
            get
            {
                return aer_list.Count;
            }
        }
        public List<AzimuthElevationRange_CGI> Aer_List
        {
            set
            {
                aer_list = value;
            }
            get
            {
                return aer_list;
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
                // While samples exist, every read replaces the stored value with the first
                // sample's Mjd_UTCG, so a value set earlier is returned only while the list is
                // empty. For example, after setting 60000.0 and then adding a sample at 60001.5,
                // the getter returns 60001.5.
                if (Count > 0)
                {
                    start_mjd_utcg = aer_list[0].Mjd_UTCG;
                }
                return start_mjd_utcg;
            }
        }
        //设置结束属性
        // 计算高低角信息的结束历元（取真实数据）
        public double Stop_Mjd_UTCG
        {
            set
            {
                stop_mjd_utcg = value;
            }
            get
            {
                // Follows the same rule as the start epoch but takes the sample at index Count -
                // 1, which is the last by position in the list, not necessarily the latest time.
                if (Count > 0)
                {
                    stop_mjd_utcg = aer_list[Count - 1].Mjd_UTCG;
                }
                return stop_mjd_utcg;
            }
        }
    }
}
