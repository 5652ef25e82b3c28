/*
 * Loads user settings from Setting.ini in the persistent data folder, and the text for the chosen
 * language from a per-language INI under StreamingAssets. Awake publishes the component as the
 * static Instance and then runs Initialize. Initialize seeds the persistent file from
 * StreamingAssets on first run, opens it, resolves the language setting and opens the matching
 * text file. GetSetting and SetSetting go through the settings parser and GetText through the
 * language parser, while FileSave closes and rebuilds them so changed values take effect.
 */
using System;
using System.IO;
using UnityEngine;

namespace BreakFast
{
    public class SettingsManager : MonoBehaviour
    {
        /// <summary>
        /// singleton Instance.
        /// to use, "SettingsManager.Instance.Language"
        /// </summary>
        public static SettingsManager Instance;
        private void Awake()
        {
            // Instance must be assigned before Initialize, which reads the language setting
            // through Instance. A later SettingsManager replaces the reference.
            Instance = this;
            Initialize();
        }

        public LanguageEnum.LanguageType Language;

        private INIParser _settingParser;

        private INIParser _languageConfigParser;

        private void Initialize()
        {
            //INIFileの場所 persistentで管理する。
            string filePath = Path.Combine(Application.persistentDataPath, "Setting.ini");
            if (!File.Exists(filePath))
            {
                // **Setting.iniが存在しない場合はstreamingAssetsからコピーを作成する。
                string src_filePath = Path.Combine(Application.streamingAssetsPath, "Setting.ini");
                if (File.Exists(src_filePath))
                {
                    // The template is copied only when the persistent file is missing, so later
                    // edits to the persistent copy are not overwritten by the StreamingAssets
                    // template.
                    File.Copy(src_filePath, filePath, true);
                }
                else
                {
                    Debug.Log("ERROR: the Setting file doesn't exist in the StreamingAssets Folder, please copy it there.");
                }
            }
            _settingParser = new INIParser();
            _settingParser.Open(filePath);

            try
            {
                // A missing Language key yields LanguageAuto ("0"). Non-numeric text makes
                // int.Parse throw, and the catch logs it, leaving Language and the language parser
                // as they were.
                int languageType = int.Parse(Instance.GetSetting(SettingEnum.SectionType.General, SettingEnum.KeyType.Language, SettngsConstants.LanguageAuto));
                // The stored number becomes a SettingEnum.Language name, which is then parsed by
                // that name, ignoring case, into LanguageEnum.LanguageType. Each non-auto name
                // must therefore exist in both enums.
                string enumToString = Enum.ToObject(typeof(SettingEnum.Language), languageType).ToString();
                if (enumToString == SettingEnum.Language.auto.ToString())
                {
                    Language = LanguageHelper.GetLanguageByOs();
                }
                else
                {
                    Language = (LanguageEnum.LanguageType)Enum.Parse(typeof(LanguageEnum.LanguageType), enumToString, true);
                }
                _languageConfigParser = new INIParser();
                // The text file is looked up by the LanguageType name under the Language folder of
                // StreamingAssets.
                _languageConfigParser.Open($"{Application.streamingAssetsPath}/Language/{Language.ToString()}.ini");
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary> ファイルの再起動（上書き保存したときに変更を適用する。） </summary>
        public void FileSave()
        {
            // Closes the current settings parser before Initialize opens a new one on the same
            // file, which also re-reads the language choice.
            _settingParser.Close();
            Initialize();
        }

        private void OnDestroy()
        {
            _settingParser.Close();
            _settingParser = null;
        }

        /// <summary> Setting用の設定値読み込み </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetSetting(SettingEnum.SectionType section, SettingEnum.KeyType key, string defaultValue)
        {
            // Values are trimmed, so callers can compare them directly with SettngsConstants
            // strings such as "0".
            return _settingParser.ReadValue(section.ToString(), key.ToString(), defaultValue).Trim();
        }

        /// <summary> Setting用のセッティンング値書き込み </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="settingValue"></param>
        public void SetSetting(SettingEnum.SectionType section, SettingEnum.KeyType key, string settingValue)
        {
            _settingParser.WriteValue(section.ToString(), key.ToString(), settingValue);
        }

        /// <summary> 言語設定ファイルから文章の取得 </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public string GetText(LanguageEnum.SectionType section, string key, string defaultValue = "")
        {
            // Stays null if the first Initialize failed before opening the language file, for
            // example on an unparsable Language value. Callers then get defaultValue.
            if (_languageConfigParser == null)
            {
                Debug.LogError("[SettingManager] Config does not exist.");
                return defaultValue;
            }

            return _languageConfigParser.ReadValue(section.ToString(), key, defaultValue).Trim();
        }
    }

    /// <summary>
    /// String codes compared with the values GetSetting returns. The same digit means different
    /// things for different keys; for example, "0" is Active, Auto, ResolutionAuto and
    /// LanguageAuto.
    /// </summary>
    public static class SettngsConstants
    {
        /// <summary> 有効化 </summary>
        public static readonly string Active = "0";

        /// <summary> 無効化 </summary>
        public static readonly string Disable = "1";

        /// <summary> 自動設定 </summary>
        public static readonly string Auto = "0";

        /// <summary> 自動設定OFF </summary>
        public static readonly string Off = "1";

        /// <summary> 解像度(自動) </summary>
        public static readonly string ResolutionAuto = "0";

        //<summary> 解像度(スケーリングなし) </summary>
        public static readonly string ResolutionNoScaling = "1";

        //<summary> 言語設定(自動) </summary>
        public static readonly string LanguageAuto = "0";

        //<summary> 言語設定(日本語) </summary>
        public static readonly string LanguageJapanese = "1";

        //<summary> 言語設定(英語) </summary>
        public static readonly string LanguageEnglish = "2";

    }
}
