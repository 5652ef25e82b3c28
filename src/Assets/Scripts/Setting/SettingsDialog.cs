/*
 * Runs a tabbed settings dialog. Start lays out every tab once while hidden, loads the toggles and
 * language dropdown from SettingsManager and opens on tab 0; later tab changes resize the dialog
 * to the chosen tab's content with a DOTween animation. No setting is written until Apply, which
 * stores each one, saves the file, reports through the callback given to show and destroys the
 * dialog; Cancel reports an empty SettingResult and destroys it too. Each setting uses a pair of
 * toggles, the first meaning active or auto and the second the opposite.
 */
#nullable enable
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

namespace BreakFast
{
    public class SettingsDialog : DialogManager
    {
        MainController _mainController;

        [Header("Setting")]
        [SerializeField] private Toggle[] tabToggle;
        [SerializeField] private RectTransform[] settingContents;
        [SerializeField] private TextMeshProUGUI[] tabName;
        [SerializeField] private Image[] tabIcon;
        public RectTransform ApplyButton;

        [SerializeField] private ToggleGroup tabGroup;

        public Toggle TooltipToggle1;
        public Toggle TooltipToggle2;
        public Toggle UpdateToggle1;
        public Toggle UpdateToggle2;
        public Toggle EnergySavingToggle1;
        public Toggle EnergySavingToggle2;
        public TMP_Dropdown LangageSelect;

        public TextMeshProUGUI RebootRequireText;
        public TextMeshProUGUI CacheClearText;

        public Action CloseDialog
        {
            get;
            set;
        } = null!;
        /// <summary>
        /// Set only by show; if show was never called, Apply and Cancel skip the callback through
        /// ?.Invoke.
        /// </summary>
        private event Action<SettingResult>? OnComplete;

        [Header("Layout")]
        [SerializeField] private float bottomHeight = 170;

        public bool IsShow = false;

        /// <summary>
        /// UpdateTab compares against this to skip a redundant update of the same tab.
        /// </summary>
        private int _currentTabIndex;
        private bool isRebootRequire;


        void Start()
        {
            base.Start();
            _mainController = GameObject.Find("MainController").GetComponent<MainController>();

            // 設定項目領域をオープンしてサイズをキャッシュしてから閉じる （StartもしくはAwake内で行う必要がある　Start以前だと領域が０な等によってキャッシュがうまくいかないので
            for (int i = 0; i < tabToggle.Length; i++)
            {
                // tabToggle, settingContents, tabName and tabIcon are indexed together here and in
                // UpdateTab, so they must have the same length and order.
                settingContents[i].gameObject.SetActive(true);
                LayoutRebuilder.ForceRebuildLayoutImmediate(settingContents[i]);
                settingContents[i].gameObject.SetActive(false);

                // Each content needs a CanvasGroup; its alpha is left at 0 so the content stays
                // invisible until UpdateRectTransform shows it.
                var canvasGroupCache = settingContents[i].GetComponent<CanvasGroup>();
                canvasGroupCache.alpha = 0.0f;
            }

            SetToggle();

            isRebootRequire = false;
            RebootRequireText.gameObject.SetActive(false);

            // UpdateTab(0, true) starts the animated resize for tab 0; the immediate call right
            // after sets the final size and alpha at once so the dialog opens already sized.
            UpdateTab(0, true);

            UpdateRectTransform(ref settingContents[0], true); // ダイアログ生成時にサイズ補正をしておく
        }

        void SetToggle()
        {

            // トグル初期値をセーブデータ反映
            var toolTipSetting = SettingsManager.Instance.GetSetting(
                SettingEnum.SectionType.General,
                SettingEnum.KeyType.Tooltip,
                SettngsConstants.Active
            );
            // Stored values are strings. "1" selects the second toggle, while "0" or any other
            // value selects the first; the two switches below use the same mapping.
            switch (toolTipSetting)
            {
                case "0":
                default:
                    TooltipToggle1.isOn = true;
                    TooltipToggle2.isOn = false;
                    break;
                case "1":
                    TooltipToggle1.isOn = false;
                    TooltipToggle2.isOn = true;
                    break;
            }

            var updateSetting = SettingsManager.Instance.GetSetting(
                SettingEnum.SectionType.General,
                SettingEnum.KeyType.Update,
                SettngsConstants.Active
            );
            switch (updateSetting)
            {
                case "0":
                default:
                    UpdateToggle1.isOn = true;
                    UpdateToggle2.isOn = false;
                    break;
                case "1":
                    UpdateToggle1.isOn = false;
                    UpdateToggle2.isOn = true;
                    break;
            }

            var energySetting = SettingsManager.Instance.GetSetting(
                SettingEnum.SectionType.Advanced,
                SettingEnum.KeyType.PowerSaving,
                SettngsConstants.Auto
            );
            switch (energySetting)
            {
                case "0":
                default:
                    EnergySavingToggle1.isOn = true;
                    EnergySavingToggle2.isOn = false;
                    break;
                case "1":
                    EnergySavingToggle1.isOn = false;
                    EnergySavingToggle2.isOn = true;
                    break;
            }

            // The saved language is the dropdown index as text, the same string Apply writes;
            // int.Parse throws FormatException if the stored value is not an integer.
            LangageSelect.value = int.Parse(SettingsManager.Instance.GetSetting(
                SettingEnum.SectionType.General,
                SettingEnum.KeyType.Language,
                SettngsConstants.LanguageAuto
            ));

        }

        private void UpdateRectTransform(ref RectTransform targetContentRtf, bool immediately = false)
        {
            var dialogRT = GetComponent<RectTransform>();
            var contentCanvasGroup = targetContentRtf.GetComponent<CanvasGroup>();

            // メッセージ数などを変更して後も、画面が更新されるようズレを検出させる

            targetContentRtf.gameObject.SetActive(true);
            LayoutRebuilder.ForceRebuildLayoutImmediate(targetContentRtf); // つじつまが合ってないと取得できない
            var msgContentHeight = targetContentRtf.sizeDelta.y;

            // The dialog keeps its width and takes bottomHeight plus the content height, e.g. 170
            // + 330 = 500 for a 330-high tab.
            var dialogDstSize = new Vector2(dialogRT.sizeDelta.x, bottomHeight + msgContentHeight);
            // The content is made transparent first so it appears only through the fade or the
            // immediate alpha of 1 below.
            contentCanvasGroup.alpha = 0;

            if (immediately)
            {
                dialogRT.sizeDelta = dialogDstSize;
                contentCanvasGroup.alpha = 1;
                LayoutRebuilder.ForceRebuildLayoutImmediate(dialogRT); // レイアウトを再構築させておく。じゃないと一瞬レイアウト位置がバグる、
                return;
            }

            // FPS saving is switched off while the tween runs and switched back on in OnComplete,
            // together with a final layout rebuild.
            FpsSavingManager.Instance.IsActive = false;
            // The resize takes 0.3 s with OutCubic; the joined fade waits 0.15 s and lasts 0.15 s,
            // so both finish together at 0.3 s.
            var seq = DOTween.Sequence()
                .Append(dialogRT.DOSizeDelta(dialogDstSize, 0.3f).SetEase(Ease.OutCubic))
                .Join(contentCanvasGroup.DOFade(1.0f, 0.15f).SetDelay(0.15f).SetEase(Ease.Linear))
                .OnComplete(() =>
                {
                    FpsSavingManager.Instance.IsActive = true;
                    LayoutRebuilder.ForceRebuildLayoutImmediate(dialogRT); // レイアウトを再構築させておく。じゃないと一瞬レイアウト位置がバグることがある、

                });
        }

        private void UpdateTab(int index, bool forceToUpdate = false)
        {
            if (!forceToUpdate && _currentTabIndex == index)  // 強制でなければ、今現在のタブ番号と同じなら更新しない
            {
                return;
            }
            for (int i = 0; i < tabToggle.Length; i++)
            {
                var toggle = tabToggle[i];
                // Child 0 of each tab toggle is the graphic shown only for the selected tab.
                var graphicNormal = toggle.transform.GetChild(0).gameObject;
                var graphicText = tabName[i];
                var graphicIcon = tabIcon[i];
                var settingContent = settingContents[i];

                graphicNormal.SetActive(index == i);
                settingContent.gameObject.SetActive(index == i);
                // Only the selected tab clears the cache message and resizes the dialog; the
                // others are just deactivated.
                if (index == i)
                {
                    RefreshMessages();
                    UpdateRectTransform(ref settingContent);
                }

                if (toggle.isOn) // ランダムに 0とか1がトグルに設定されると、現在の値が欠けてしまう。onになってない値は信用してはいけない
                {
                    _currentTabIndex = index;
                }
            }

        }

        private void RefreshMessages()
        {
            // Clears the cache-clear notice so it does not carry over to another tab.
            CacheClearText.text = string.Empty;
        }

        public void show(Action<SettingResult> onComplete)
        {
            // show only stores the callback used by Apply and Cancel; it changes nothing on
            // screen.
            Debug.Log("SettingDialog:Show");
            OnComplete = onComplete;
        }

        public void OnTabValueChanged(int no)
        {
            // no is the tab index; picking the current tab again is ignored by UpdateTab.
            UpdateTab(no);
        }

        public void OnToggleValueChenged()
        {
            // Only the language dropdown decides the reboot notice; CheckRebootRequire looks at no
            // other control.
            CheckRebootRequire();
            if (isRebootRequire)
            {
                RebootRequireText.gameObject.SetActive(true);
            }
            else
            {
                RebootRequireText.gameObject.SetActive(false);
            }
        }

        public void OnButtonPressApply()
        {
            // Settings are written one by one to SettingsManager and saved to file once at the
            // end, then the callback runs and the dialog is destroyed.
            var result = new SettingResult();

            SettingsManager.Instance.SetSetting(
                SettingEnum.SectionType.General,
                SettingEnum.KeyType.Tooltip,
                TooltipToggle1.isOn ? SettngsConstants.Active : SettngsConstants.Disable
                );       

            SettingsManager.Instance.SetSetting(
                SettingEnum.SectionType.General,
                SettingEnum.KeyType.Update,
                UpdateToggle1.isOn ? SettngsConstants.Active : SettngsConstants.Disable
                );

            var isAutoEnergySaving = EnergySavingToggle1.isOn ? SettngsConstants.Auto : SettngsConstants.Off;
            // The old power-saving value has to be read before it is overwritten below. For
            // example, saved Auto with the second toggle on gives Off, which differs, so
            // IsEnergySaveChanged becomes true.
            var beforeEnergySaving = SettingsManager.Instance.GetSetting(
                SettingEnum.SectionType.Advanced,
                SettingEnum.KeyType.PowerSaving,
                SettngsConstants.Auto
            );

            if (isAutoEnergySaving != beforeEnergySaving)
            {
                result.IsEnergySaveChanged = true;
            }

            SettingsManager.Instance.SetSetting(
                SettingEnum.SectionType.Advanced,
                SettingEnum.KeyType.PowerSaving,
                EnergySavingToggle1.isOn ? SettngsConstants.Auto : SettngsConstants.Off
                );
            // The language is stored as the dropdown index in text form, the value SetToggle
            // parses and CheckRebootRequire compares against.
            SettingsManager.Instance.SetSetting(
                SettingEnum.SectionType.General,
                SettingEnum.KeyType.Language,
                LangageSelect.value.ToString()
                );


            SettingsManager.Instance.FileSave();

            OnComplete?.Invoke(result);
            Destroy(gameObject);
        }

        private void CheckRebootRequire()
        {
            var preLanguage = SettingsManager.Instance.GetSetting(
                SettingEnum.SectionType.General,
                SettingEnum.KeyType.Language,
                SettngsConstants.LanguageAuto
                );
            // With saved "0" and dropdown index 2, "2" differs from "0" and a reboot is required;
            // moving back to index 0 clears it again.
            if (LangageSelect.value.ToString() != preLanguage)
            {
                isRebootRequire = true;
            }
            else
            {
                isRebootRequire = false;
            }
        }

        public void OnButtonPressCancel()
        {
            // Cancel writes no setting, so toggle and dropdown changes are discarded, and the
            // result keeps IsEnergySaveChanged false.
            var result = new SettingResult();
            OnComplete?.Invoke(result);
            Destroy(gameObject);
        }

        public void OnButtonPressCacheClear()
        {
            // The cache is deleted at once, not at Apply, and Cancel does not undo it; the message
            // stays until the next tab switch clears it.
            ImageCacheManager.deleteAllCache();
            CacheClearText.text = LanguageHelper.GetString(LanguageEnum.SectionType.SettingDialog, "CacheMessage");
        }
    }

    /// <summary>
    /// Passed to the show callback; IsEnergySaveChanged is true only when Apply changed the
    /// power-saving setting.
    /// </summary>
    public class SettingResult
    {
        public bool IsEnergySaveChanged = false;
    }
}
