/*
 * Lets the user pick the web camera device of the selected camera widgets and toggle a live
 * preview of it. UpdateUI shows the first element's device in the dropdown and closes a running
 * preview that shows a different device. Picking a device closes any running preview, commits the
 * new name to every selected element and refreshes. The preview button either closes an open
 * preview or opens one for the stored device name's position in the device list captured in Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using BreakFast.Cloud;
using UnityEngine;
using UnityEngine.UI;

public class CameraWidgetInspector : WidgetInspectorBase
{
    [SerializeField] CameraDropdownList cameraList;
    [SerializeField] CameraPreview      cameraPreview;
    [SerializeField] BfTooltip          cameraPreviewTooltip;
    [SerializeField] Button             cameraPreviewButton;

    public override void SetViewport(RectTransform viewport)
    {
    }

    List<string> cameraDevices     = new List<string>();
    string       cameraAutoFormat  = String.Empty;

    public override void UpdateUI()
    {
        if (firstElement == null)
        {
            SetActive(false);
            return;
        }

        if (firstElement.Content.Type != WidgetType.WebCamera)
        {
            SetActive(false);
            return;
        }

        SetActive(true);
        var deviceName = firstElement.Content.WebCamera.DeviceName;
        cameraList.ApplySelection(deviceName);

        // A preview is closed only when it is running on a device other than the stored one, so
        // refreshes for the same device keep it open.
        if (cameraPreview.GetCurrentDeviceName() != deviceName &&
            cameraPreview.IsActivePreviewCamera)
        {
            cameraPreview.CloseCameraPreview();
        }
    }

    string onChangedState()
    {
        // The returned name follows the preview state: the open text while no preview runs, the
        // close text otherwise.
        if (!cameraPreview.IsActivePreviewCamera)
        {
            return "OpenCameraPreviewButton";
        }
        return "CloseCameraPreviewButton";
    }

    void onSelectedCameraDevice(string deviceName)
    {
        var modifyElements = WidgetInspectorController.Apply(elements, content =>
        {
            // Only a differing name is written; elements already on that device keep their content
            // unchanged.
            if (content.WebCamera.DeviceName != deviceName)
            {
                content.WebCamera.DeviceName = deviceName;
            }
            return content;
        });
        // Any running preview is closed before the commit, whichever device was picked.
        if (cameraPreview.IsActivePreviewCamera)
        {
            cameraPreview.CloseCameraPreview();
        }
        invokeCommitElements(modifyElements);
        UpdateUI();
    }

    void onClickPreviewCamera()
    {
        if (cameraPreview.IsActivePreviewCamera)
        {
            cameraPreview.CloseCameraPreview();
            return;
        }

        try
        {
            // IndexOf gives -1 when the stored name isn't in the captured list. Any exception from
            // opening the preview is logged rather than thrown.
            var index = cameraDevices.IndexOf(firstElement.Content.WebCamera.DeviceName);

            cameraPreview.OpenCameraPreview(index);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    // Use this for initialization
    void Start()
    {
        cameraAutoFormat = LanguageHelper.GetString(LanguageEnum.SectionType.WebCameraWidgetInspector, "CameraAuto");
        var devices = WebCamTexture.devices;
        // Device names are captured once here, and onClickPreviewCamera looks up indexes in this
        // list.
        cameraDevices = devices.Select(d => d.name).ToList();
        cameraList.OnClickItem += onSelectedCameraDevice;
        cameraPreviewTooltip.OnChangedState += onChangedState;
        cameraPreviewButton.onClick.AddListener(onClickPreviewCamera);
    }

    void Update()
    {
        var devices = WebCamTexture.devices;
        cameraDevices.SequenceEqual(devices.Select(d => d.name));
    }
}
