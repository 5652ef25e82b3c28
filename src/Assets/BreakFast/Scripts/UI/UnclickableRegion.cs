/*
 * A full-cover Image whose instances are all shown, hidden and recolored together through static
 * members. Each instance registers itself on Start in play mode, sets its color to clear and turns
 * its raycast target on, then deactivates until Show is called. OnDestroy unregisters it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 指定の色でプレーンカポったカバーします。
/// マウスクリックもカバーするが、カバーで重なっているUIもマウスクリックをカバーする為、UnclickableRegionを最前面にする必要があります。
/// </summary>
public class UnclickableRegion : Image
{
    /// <summary>
    /// Shared by all instances. Unity calls Start only on active objects, so a region must be
    /// active when the scene starts in order to be registered here.
    /// </summary>
    static HashSet<UnclickableRegion> regions = new HashSet<UnclickableRegion>();
    static Color imageColor = Color.clear;

    /// <summary>
    /// このUIで使用するImageコンポーネントの色
    /// </summary>
    public static Color ImageColor
    {
        set
        {
            foreach (var region in regions)
                region.color = value;
            imageColor = value;
        }
        get => imageColor;
    }

    /// <summary>
    /// 指定の色でマウスクリックをカバーする。
    /// </summary>
    public static void Show(Color color)
    {
        // The color is pushed to every registered region before they are activated.
        ImageColor = color;
        Show();
    }

    /// <summary>
    /// マウスクリックをカバーする
    /// </summary>
    public static void Show()
    {
        setActive(true);
    }

    /// <summary>
    /// マウスクリックのカバーを解除する
    /// </summary>
    public static void Hide()
    {
        setActive(false);
    }

    static bool isActive = false;

    /// <summary>
    /// アクティブの状態を設定します。
    /// </summary>
    /// <param name="active"></param>
    static void setActive(bool active)
    {
        foreach (var region in regions)
            region.gameObject.SetActive(active);
        isActive = active;
    }

    protected override void Start()
    {
        base.Start();

        if (!Application.isPlaying)
            return;

        color = Color.clear;
        raycastTarget = true;
        regions.Add(this);
        gameObject.SetActive(false);
    }

    protected override void OnDestroy()
    {
        if (!Application.isPlaying)
            return;

        regions.Remove(this);
    }
}
