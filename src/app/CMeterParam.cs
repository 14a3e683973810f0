/*
 * Holds a root meter's parameter menu codes and strings, and counts as equal to an int when that
 * code appears in the menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObveZa.app
{
    public class CMeterParam : IEquatable<int>
    {
        public List<int> ParaMenu_Cmd16H { get; set; }//每个根表所能提供的参数，最多24个参数菜单，C16H
        public List<string> ParaMStr { get; set; }//每个根表参数字符串，0x0A(10, 换行)，0x09(9, 列表)
        public bool Equals(int other)
        {//实现查询LINQ
            // Counts every match instead of stopping at the first one, and throws if the menu list
            // is null.
            return (from r in ParaMenu_Cmd16H
                    where r == other
                    select r).Count() > 0;
        }
    }
}
