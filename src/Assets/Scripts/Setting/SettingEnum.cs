/*
 * Enums naming settings sections, setting keys and language choices; SettingsDialog stores
 * Tooltip, Update and Language under General and PowerSaving under Advanced.
 */
using UnityEngine;

namespace BreakFast
{
    public class SettingEnum
    {
        ///<summary>
        /// 設定の項目名
        /// </summary>
        public enum SectionType
        {
            General,
            Advanced
        }

        ///<summary>
        /// 設定の内容名
        /// </summary>
        public enum KeyType
        {
            Tooltip,
            Language,
            Update,
            Resolution,
            PowerSaving
        }

        ///<summary>
        /// 設定の言語名
        /// </summary>
        public enum Language
        {
            auto,
            japanese,
            english
        }

    }
}
