/*
 * Provides two sort comparers: Detail_DotsCompare orders arcs by their end epoch, and
 * PropertyComparer<T> orders any objects by a property chosen at run time through a
 * PropertyDescriptor, as a BindingList sort for a grid would supply. PropertyComparer reads both
 * property values by reflection on each comparison, compares them in ascending order and negates
 * the result when sorting descending.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Basic_Astrodynamics
{
    /// <summary>
    /// 根据接续时间进行排序
    /// </summary>
    public class Detail_DotsCompare : IComparer<Aer_List_Facility_Arc>
    {
        public int Compare(Aer_List_Facility_Arc A, Aer_List_Facility_Arc B)
        {
            // Sorts ascending by Stop_Mjd_UTCG, which comes from each arc's last sample when its
            // list is non-empty. Equal end epochs return 0, and because List.Sort is not stable,
            // the order of such arcs after sorting is not fixed.
            if (A.Stop_Mjd_UTCG > B.Stop_Mjd_UTCG)
            {
                return 1;
            }
            else if (A.Stop_Mjd_UTCG == B.Stop_Mjd_UTCG)
            {
                return 0;
            }
            else
                return -1;
        }
    }
    /// <summary>
    /// 列表动态排序(绑定数据Bandingding):
    /// DataGridViewSort有2个类PropertyComparer<T>和ReverseComparer<T>;
    /// BindingList先调用一系列方法;
    /// propertyComparer = new PropertyComparer<xyz_lla_list>(prop, direction);
    /// ((List<xyz_lla_list>)Items).Sort(propertyComparer);
    /// isSorted = true;
    /// </summary>
    /// <typeparam name="T">
    /// 直接调用(datagridview):PropertyComparer==PropertyComparer<类名>;
    /// </typeparam>
    public class PropertyComparer<T> : IComparer<T>
    {
        //先声明
        PropertyDescriptor _property;
        /// <summary>
        /// Set once at construction. Only the descriptor's Name is used, and only for the
        /// reflection lookup.
        /// </summary>
        ListSortDirection _direction;
        //构造方法
        public PropertyComparer(PropertyDescriptor property, ListSortDirection direction)
        {
            _property = property;
            _direction = direction;
        }
        //实现IComparer<T>比较的泛型方法：
        /// <summary>
        /// PropertyComparer中的类方法1:比较
        /// </summary>
        /// <param name="xWord"></param>
        /// <param name="yWord"></param>
        /// <returns></returns>
        public int Compare(T xWord, T yWord)
        {
            //获取属性值
            object xValue = GetPropertyValue(xWord, _property.Name);
            object yValue = GetPropertyValue(yWord, _property.Name);
            //相互比较
            if (_direction == ListSortDirection.Ascending)
            {
                return CompareAscending(xValue, yValue);
            }
            else
            {
                return CompareDescending(xValue, yValue);
            }
        }
        /// <summary>
        /// PropertyComparer中的类方法2:相等
        /// </summary>
        /// <param name="xWord"></param>
        /// <param name="yWord"></param>
        /// <returns></returns>
        public bool Equals(T xWord, T yWord)
        {
            // Equals and GetHashCode defer to the objects' own overrides and play no part in
            // Compare.
            return xWord.Equals(yWord);
        }
        /// <summary>
        /// PropertyComparer中的类方法3:拉伸
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int GetHashCode(T obj)
        {
            return obj.GetHashCode();
        }
        /// <summary>
        /// PropertyComparer中类对应的私有方法
        /// </summary>
        /// <param name="xValue"></param>
        /// <param name="yValue"></param>
        /// <returns></returns>
        private int CompareAscending(Object xValue, Object yValue)
        {
            int result;
            if (xValue is IComparable) // 判断xValue是否实现了IComparable接口
            {
                // When the left value implements IComparable, its CompareTo decides, so the right
                // value must be a type it accepts. For example, the doubles 2.5 and 7.0 give a
                // negative result.
                result = ((IComparable)xValue).CompareTo(yValue);
            }
            else if (xValue.Equals(yValue))
            {
                result = 0;
            }
            else result = xValue.ToString().CompareTo(yValue.ToString());
            return result;
        }
        private int CompareDescending(Object xValue, Object yValue)
        {
            //返回相反数
            return CompareAscending(xValue, yValue) * (-1);
        }
        private object GetPropertyValue(T value, string property)
        {
            // Looks the property up on each object's runtime type, so a derived type's own
            // property is found. GetProperty returns null when no public property of that name
            // exists, so the name must exist on every object being sorted.
            PropertyInfo propertyinfo = value.GetType().GetProperty(property);
            return propertyinfo.GetValue(value, null);
        }
    }
}
