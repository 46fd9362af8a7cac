/*
 * Orders display numbers ascending and puts negative numbers after all others.
 */
using System.Collections.Generic;

namespace CustomMediaTool3
{
    /// <summary>
    /// UINumber の比較。未使用の番号(App.UnUseItemNum、負の値)は使用中の番号すべての後ろに並べる
    /// </summary>
    public class EmptyStringsAreLast : IComparer<int>
    {
        public int Compare(int x, int y)
        {
            if (x < 0 || y < 0)
            {
                // Compare(-1, 3) gives true.CompareTo(false) = 1, and two negatives compare equal.
                return (x < 0).CompareTo(y < 0);
            }
            return x.CompareTo(y);
        }
    }
}
