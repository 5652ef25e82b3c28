using System.Collections.Generic;

namespace BreakFast.Helper.Utils
{
    /// <summary>
    /// Algorithm.CleanDuplicatedToken の結果
    /// </summary>
    public class TokenCleanResult<T>
    {
        /// <summary>
        /// 連続する区切りを 1 つにした並び
        /// </summary>
        public List<T> CleanList = new List<T>();

        /// <summary>
        /// 取り除いた区切り
        /// </summary>
        public List<T> ErasedTokens = new List<T>();
    }
}
