/*
 * Shows a live webcam feed in a RawImage, fitted inside CameraPreviewRef with the video's aspect
 * ratio kept. OpenCameraPreview clears the render texture to black, stops any running feed through
 * CloseCameraPreview, then starts a new WebCamTexture on a copy of the default material.
 * CloseCameraPreview stops the feed, destroys that material and shows BlackTexture.
 * IsActivePreviewCamera is the shared state: Update refits and shows the image only while it is
 * true, and OnDisable closes a running camera.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class CameraPreview : MonoBehaviour
{
    public RectTransform CameraPreviewRef;

    // リセット時のカメラの映像
    public Texture BlackTexture;
    // RenderTextureの背景
    public RenderTexture MovieRenderTexture;
    // カメラの映像を表示するRawImage
    public RawImage WebCamRawImage;

    // カメラのプレビューが起動しているかどうか
    public bool IsActivePreviewCamera;
    // 表示する録画デバイスのサイズ
    private Vector2Int _WebCamSize = new Vector2Int(1980, 1080);
    // カメラの録画FPS
    private int _WebCamFPS = 60;
    // カメラのデータ
    private WebCamTexture _WebCamTexture;

    // 現在起動しているデバイス名
    private string _DeviceName = "";

    // Start is called before the first frame update
    void Start()
    {
        IsActivePreviewCamera = false;
    }

    // Update is called once per frame
    void Update()
    {
        if (IsActivePreviewCamera)
        {
            {
                // 背景のカメラモードに準じてサイズを変更
                Vector2 videoPos = (new Vector2(_WebCamTexture.width, _WebCamTexture.height));
                WebCamRawImage.GetComponent<RectTransform>().sizeDelta = videoPos;
                    
                // CameraPreviewRef内でWebCamTextureをリサイズ
                Vector2 videoSize = (new Vector2(_WebCamTexture.width, _WebCamTexture.height));
                // The image is scaled to whichever container side is the tighter fit. Example: a
                // 1920x1080 feed (ratio 1.78) in a 400x300 box (ratio 1.33) is the wider of the
                // two, so it gets width 400 and height 400 / 1.78 = 225. A 640x480 feed (ratio
                // 1.33) in a 400x225 box gets height 225 and width 300.
                float videoRatio = videoSize.x / videoSize.y;

                // 分母算出
                // 横幅固定
                float srcWidth = CameraPreviewRef.rect.width;
                float sclHeight = srcWidth / videoRatio;
                // 縦幅固定
                float srcHeight = CameraPreviewRef.rect.height;
                float sclWidth = srcHeight * videoRatio;

                // 較差チェック
                if (videoRatio > CameraPreviewRef.rect.width / CameraPreviewRef.rect.height)
                {
                    WebCamRawImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, srcWidth);
                    WebCamRawImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sclHeight);
                }
                else
                {
                    WebCamRawImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, sclWidth);
                    WebCamRawImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, srcHeight);
                }
            }
        }

        // Runs every frame, so the image is hidden as soon as the flag drops.
        WebCamRawImage.gameObject.SetActive(IsActivePreviewCamera);
    }

    /// <summary>
    /// 現在起動しているデバイス名の取得
    /// </summary>
    /// <returns>現在のデバイス名</returns>
    public string GetCurrentDeviceName() => _DeviceName;

    /// <summary>
    /// カメラのプレビューを表示する
    /// </summary>
    /// <param name="deviceIndex">使用するデバイス番号</param>
    public void OpenCameraPreview(int deviceIndex = 0)
    {
        // デバイス一覧の最初は動作しないケースがある
        if (deviceIndex <= 0)
            deviceIndex = 0;

        // 背景を黒に塗る
        RenderTexture.active = MovieRenderTexture;
        // Clears the active render target, MovieRenderTexture, to opaque black before any feed
        // starts.
        GL.Begin(GL.TRIANGLES);
        GL.Clear(true, true, new Color(0, 0, 0, 1));
        GL.End();

        // カメラの情報を取得
        var devices = WebCamTexture.devices;
        // カメラが存在しなかったら終了
        if (devices.Length == 0)
        {
            CloseCameraPreview();
            IsActivePreviewCamera = false;
            return;
        }

        // Stops and releases any earlier feed first, so the previous one does not keep running.
        CloseCameraPreview();
        // A new copy of the default material is used, so setting its mainTexture leaves the shared
        // default unchanged, and CloseCameraPreview can destroy it.
        Material material = new Material(WebCamRawImage.defaultMaterial);
        WebCamRawImage.material = material;
        // The index is clamped only from below, and this indexing is outside the try, so a value
        // at or above the device count throws here. The size and frame rate are requests; Update
        // reads the delivered resolution back from the texture.
        _WebCamTexture = new WebCamTexture(devices[deviceIndex].name, _WebCamSize.x, _WebCamSize.y, _WebCamFPS);
        WebCamRawImage.texture = _WebCamTexture;
        WebCamRawImage.material.mainTexture = _WebCamTexture;

        try
        {
            _WebCamTexture.Play();
            // The flag and device name are set only after Play returns without throwing.
            IsActivePreviewCamera = true;
            _DeviceName = devices[deviceIndex].name;
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            CloseCameraPreview();
        }
    }

    /// <summary>
    /// プレビューを非表示にする
    /// </summary>
    public void CloseCameraPreview()
    {
        // Unity's object test is false for a null or destroyed texture, so a repeated close skips
        // the stop and only resets the flag and name.
        if (_WebCamTexture)
        {
            // カメラのキャプチャーを停止
            _WebCamTexture.Stop();
            _WebCamTexture = null;
            // 画面を黒く
            Material material = WebCamRawImage.material;
            if (material != null)
                Destroy(material);
            WebCamRawImage.texture = BlackTexture;
            WebCamRawImage.material.mainTexture = null;
        }

        IsActivePreviewCamera = false;
        _DeviceName = string.Empty;
    }

    private void OnDisable()
    {
        // Stops the camera when the component or its object is disabled, so the device does not
        // keep capturing.
        if (IsActivePreviewCamera)
            CloseCameraPreview();
    }
}
