/*
 * Shared helpers for null defaults, enum and group-layout cycling, grouping of element lists,
 * strings, URLs, colors, textures and video, deferred calls, and UI rectangles and raycasts. The
 * grouping helpers work on flat lists in which separator items divide groups. GroupBySeparator and
 * SplitGroups cut the list into groups, GroupOp and UnGroupOp rearrange those groups, and
 * JoinGroups rebuilds a flat list, reusing the original separator objects where it can.
 * NormalizeCommonAttributes then gives each group one set of group values. GetCanvasRectangle
 * turns a RectTransform into top-left-origin GUI coordinates, as IMGUI drawing needs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BreakFast;
using BreakFast.Helper.Utils;
using Cysharp.Threading.Tasks;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// アプリ全体で使う小さな処理 (拡張メソッドを含む)
/// </summary>
public static class Algorithm
{
    #region Null

    /// <summary>
    /// A shared empty array. With no elements there is nothing to modify, so one instance can be
    /// handed out everywhere.
    /// </summary>
    public static readonly byte[] ZeroBytes = new byte[0];

    /// <summary>
    /// value が null なら orDefault を入れる
    /// </summary>
    public static void AvoidNull<T>(ref T value, T orDefault)
    {
        // For a non-nullable value type this comparison is always false. Only null references and
        // empty Nullable values get replaced.
        if (value == null)
        {
            value = orDefault;
        }
    }

    /// <summary>
    /// value が null なら空文字列を入れる
    /// </summary>
    public static void AvoidNull(ref string value)
    {
        AvoidNull(ref value, string.Empty);
    }

    /// <summary>
    /// value が null または空文字列なら orDefault を入れる
    /// </summary>
    public static void AvoidNullOrEmpty(ref string value, string orDefault)
    {
        if (string.IsNullOrEmpty(value))
        {
            value = orDefault;
        }
    }

    #endregion

    #region Enum

    /// <summary>
    /// 次の値 (最後の値の次は最初の値)
    /// </summary>
    public static T NextEnum<T>(T value) where T : struct, Enum
    {
        // Distinct collapses names that share a value. Without it, two aliases with the same value
        // would make the next value equal the current one, and cycling would stall.
        var values = ((T[])Enum.GetValues(typeof(T))).Distinct().ToList();
        var index = values.IndexOf(value);
        // A value that is not a defined member gives IndexOf -1, so the first value is returned.
        // The last value wraps to the first.
        return values[(index + 1) % values.Count];
    }

    /// <summary>
    /// The order in which NextLayout steps through Grid layouts. A GridLayout not in the list gives
    /// index -1 and moves to Tile2.
    /// </summary>
    static readonly GridLayoutType[] GridLayoutOrder =
    {
        GridLayoutType.Tile2, GridLayoutType.Tile3, GridLayoutType.Tile4,
        GridLayoutType.ListLeft, GridLayoutType.ListRight, GridLayoutType.WingEdge,
    };

    static readonly FrameLayoutType[] FrameLayoutOrder =
    {
        FrameLayoutType.StepLeft, FrameLayoutType.StepRight,
        FrameLayoutType.BrickTop, FrameLayoutType.BrickBottom,
    };

    /// <summary>
    /// グループのレイアウトを次に進める
    /// Vertical → Grid (Tile2 … WingEdge) → Frame (StepLeft … BrickBottom) → Vertical
    /// </summary>
    public static Element.CommonContentType NextLayout(Element.CommonContentType common)
    {
        // Example: Grid/WingEdge is the last grid entry, so it moves to Frame/StepLeft.
        // Frame/BrickBottom moves to Vertical. Vertical, or any other layout, starts Grid at
        // Tile2.
        switch (common.ElementLayout)
        {
            case ElementLayoutType.Grid:
                {
                    var index = Array.IndexOf(GridLayoutOrder, common.GridLayout);
                    if (index + 1 < GridLayoutOrder.Length)
                    {
                        common.GridLayout = GridLayoutOrder[index + 1];
                    }
                    else
                    {
                        common.ElementLayout = ElementLayoutType.Frame;
                        common.FrameLayout = FrameLayoutOrder[0];
                    }
                }
                break;

            case ElementLayoutType.Frame:
                {
                    var index = Array.IndexOf(FrameLayoutOrder, common.FrameLayout);
                    if (index + 1 < FrameLayoutOrder.Length)
                    {
                        common.FrameLayout = FrameLayoutOrder[index + 1];
                    }
                    else
                    {
                        // Returning to Vertical leaves GridLayout and FrameLayout at their
                        // previous values.
                        common.ElementLayout = ElementLayoutType.Vertical;
                    }
                }
                break;

            default:
                common.ElementLayout = ElementLayoutType.Grid;
                common.GridLayout = GridLayoutOrder[0];
                break;
        }
        return common;
    }

    #endregion

    #region Sequence

    /// <summary>
    /// インデックスが 1 ずつ増えているか (要素が 0 個、1 個なら true)
    /// </summary>
    public static bool IndexIsSequencial(IList<int> indices)
    {
        // Each index must be exactly one more than the one before. [3,4,5] is true, while [3,5]
        // and [4,3] are false.
        for (int i = 1; i < indices.Count; i++)
        {
            if (indices[i] != indices[i - 1] + 1)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// 長さが同じで、同じ位置の要素がすべて ReferenceEquals であるか
    /// </summary>
    public static bool SequenceReferenceEqual<T>(this IEnumerable<T> a, IEnumerable<T> b) where T : class
    {
        // Two nulls are equal. A null and a sequence are not.
        if (a == null || b == null)
        {
            return ReferenceEquals(a, b);
        }

        using (var ea = a.GetEnumerator())
        using (var eb = b.GetEnumerator())
        {
            while (true)
            {
                var hasA = ea.MoveNext();
                var hasB = eb.MoveNext();
                // Both enumerators advance together, so a length difference shows up as one ending
                // before the other.
                if (hasA != hasB)
                {
                    return false;
                }
                if (!hasA)
                {
                    return true;
                }
                if (!ReferenceEquals(ea.Current, eb.Current))
                {
                    return false;
                }
            }
        }
    }

    public static void Swap<T>(ref T a, ref T b)
    {
        var temp = a;
        a = b;
        b = temp;
    }

    /// <summary>
    /// min ≦ value ≦ max
    /// </summary>
    public static bool Contains(float value, float min, float max)
    {
        // Both bounds are inclusive. With min greater than max, the result is always false.
        return min <= value && value <= max;
    }

    #endregion

    #region Grouping

    /// <summary>
    /// GroupOp / UnGroupOp の要素の分類
    /// </summary>
    public enum GroupCategory
    {
        Separator,
        UnSelectedElement,
        /// <summary>
        /// Element is an alias with the same value as UnSelectedElement, so comparisons treat the
        /// two names alike.
        /// </summary>
        SelectedElement,

        // 別名
        Element = UnSelectedElement,
    }

    /// <summary>
    /// 条件を満たすものと満たさないものに分けた結果
    /// </summary>
    public class Grouped<T>
    {
        public List<T> TrueList = new List<T>();
        public List<T> FalseList = new List<T>();
    }

    /// <summary>
    /// 順番を保ったまま、predicate を満たすものと満たさないものに分ける
    /// </summary>
    public static Grouped<T> BinaryGrouping<T>(IEnumerable<T> list, Func<T, bool> predicate)
    {
        // Predicate is called once per item, and both lists keep the input order.
        var grouped = new Grouped<T>();
        foreach (var item in list)
        {
            if (predicate(item))
            {
                grouped.TrueList.Add(item);
            }
            else
            {
                grouped.FalseList.Add(item);
            }
        }
        return grouped;
    }

    /// <summary>
    /// 連続する区切りを 1 つにする。取り除いた区切りは ErasedTokens に入る。
    /// </summary>
    public static TokenCleanResult<T> CleanDuplicatedToken<T>(IEnumerable<T> tokens, Func<T, bool> isSeparator)
    {
        // Example with | as separator: [A, |, |, B, |] keeps [A, |, B, |] and erases the second |.
        // A run at the start or end is shortened to one separator but not removed.
        var result = new TokenCleanResult<T>();
        var lastIsSeparator = false;
        foreach (var token in tokens)
        {
            var separator = isSeparator(token);
            if (separator && lastIsSeparator)
            {
                result.ErasedTokens.Add(token);
                continue;
            }
            result.CleanList.Add(token);
            lastIsSeparator = separator;
        }
        return result;
    }

    /// <summary>
    /// 区切りで分けたグループ (区切りでない要素のインデックスの並び) を返す。空のグループは返さない。
    /// </summary>
    public static IEnumerable<List<int>> GroupBySeparator<T>(IList<T> list, Func<T, bool> isSeparator)
    {
        // Example: [|, A, B, |, |, C] gives [[1,2],[5]]. A separator closes the current group, and
        // the empty groups from leading or repeated separators are dropped.
        var groups = new List<List<int>>();
        var group = new List<int>();
        for (int i = 0; i < list.Count; i++)
        {
            if (isSeparator(list[i]))
            {
                if (group.Count > 0)
                {
                    groups.Add(group);
                    group = new List<int>();
                }
            }
            else
            {
                group.Add(i);
            }
        }
        if (group.Count > 0)
        {
            groups.Add(group);
        }
        return groups;
    }

    /// <summary>
    /// 選択された要素を 1 つのグループにまとめる。
    /// まとめたグループは最初に選択された要素の位置に置き、選択されていない要素は元のグループの順番のまま残す。
    /// </summary>
    public static List<T> GroupOp<T>(IList<T> list, Func<T, GroupCategory> categoryOf, Func<T> newSeparator)
    {
        // Example with S selected, U unselected and | separators: [U1, S1, |, U2, S2, U3] becomes
        // groups [U1], [S1, S2], [U2, U3]. These are joined as [U1, |, S1, S2, |, U2, U3], where
        // the second separator comes from newSeparator.
        Func<T, bool> isSelected = e => categoryOf(e) == GroupCategory.SelectedElement;
        var selected = list.Where(isSelected).ToList();
        // An empty list also takes this path, so JoinGroups always receives at least one item.
        if (selected.Count < 1)
        {
            return new List<T>(list);
        }

        var groups = new List<List<T>>();
        var placed = false;
        foreach (var group in SplitGroups(list, categoryOf))
        {
            if (!group.Any(isSelected))
            {
                groups.Add(group);
                continue;
            }

            if (!placed)
            {
                // before holds the unselected items ahead of the first selected one. after
                // collects every unselected item that follows it in the group, including items
                // lying between selected ones.
                var first = group.FindIndex(e => isSelected(e));
                var before = group.Take(first).ToList();
                var after = group.Skip(first).Where(e => !isSelected(e)).ToList();
                if (before.Count > 0)
                {
                    groups.Add(before);
                }
                // selected already holds every selected item of the whole list, in list order.
                groups.Add(selected);
                if (after.Count > 0)
                {
                    groups.Add(after);
                }
                placed = true;
            }
            else
            {
                // Later groups lose their selected items, which are already in the combined group.
                // A group made only of selected items disappears.
                var rest = group.Where(e => !isSelected(e)).ToList();
                if (rest.Count > 0)
                {
                    groups.Add(rest);
                }
            }
        }

        return JoinGroups(list, groups, categoryOf, newSeparator);
    }

    /// <summary>
    /// 選択された要素をそれぞれ 1 つだけのグループにする。選択されていない要素の並びはそのまま残す。
    /// </summary>
    public static List<T> UnGroupOp<T>(IList<T> list, Func<T, GroupCategory> categoryOf, Func<T> newSeparator)
    {
        // Example: a group [U1, S1, S2, U2] splits into [U1], [S1], [S2], [U2]. A group with no
        // selected item passes through as a single run.
        Func<T, bool> isSelected = e => categoryOf(e) == GroupCategory.SelectedElement;
        if (!list.Any(isSelected))
        {
            return new List<T>(list);
        }

        var groups = new List<List<T>>();
        foreach (var group in SplitGroups(list, categoryOf))
        {
            var run = new List<T>();
            foreach (var element in group)
            {
                if (isSelected(element))
                {
                    if (run.Count > 0)
                    {
                        groups.Add(run);
                        run = new List<T>();
                    }
                    groups.Add(new List<T> { element });
                }
                else
                {
                    run.Add(element);
                }
            }
            if (run.Count > 0)
            {
                groups.Add(run);
            }
        }

        return JoinGroups(list, groups, categoryOf, newSeparator);
    }

    static List<List<T>> SplitGroups<T>(IList<T> list, Func<T, GroupCategory> categoryOf)
    {
        // Converts the index groups into element lists. Separators are not included.
        return GroupBySeparator(list, e => categoryOf(e) == GroupCategory.Separator)
            .Select(indices => indices.Select(i => list[i]).ToList())
            .ToList();
    }

    // グループを区切りでつなぐ。元の区切りを順に使い、足りなければ新しく作る。先頭と末尾の区切りは元の並びに合わせる。
    static List<T> JoinGroups<T>(IList<T> source, List<List<T>> groups, Func<T, GroupCategory> categoryOf, Func<T> newSeparator)
    {
        // Original separators are handed out in source order, and newSeparator is called only when
        // the groups need more separators than the source had.
        var separators = new Queue<T>(source.Where(e => categoryOf(e) == GroupCategory.Separator));
        Func<T> nextSeparator = () => separators.Count > 0 ? separators.Dequeue() : newSeparator();

        var result = new List<T>();
        // A source that starts with a separator gets exactly one leading separator, even if it
        // began with several. The same holds for the trailing separator below.
        if (categoryOf(source[0]) == GroupCategory.Separator)
        {
            result.Add(nextSeparator());
        }
        for (int i = 0; i < groups.Count; i++)
        {
            if (i > 0)
            {
                result.Add(nextSeparator());
            }
            result.AddRange(groups[i]);
        }
        if (categoryOf(source[source.Count - 1]) == GroupCategory.Separator)
        {
            result.Add(nextSeparator());
        }
        return result;
    }

    /// <summary>
    /// 区切りで分けたグループごとに、グループの値 (GroupColor, ElementLayout, GridLayout, FrameLayout, VerticalAlign, State.IsExpand) をそろえる。
    /// 値はグループの先頭の要素のもの。preferGroupedValue のときは、縦並び (Vertical) でない最初の要素のもの
    /// (グループをつないだとき、すでにグループだった側の値を使う)。区切りの間に 1 つだけの要素は縦並びにする。
    /// </summary>
    public static List<Element> NormalizeCommonAttributes(IList<Element> elements, bool preferGroupedValue)
    {
        var result = new List<Element>(elements);
        // Elements are replaced in place without changing the list length, so the group indices
        // computed from result stay valid.
        foreach (var group in GroupBySeparator(result, e => e.IsSeparator))
        {
            var leader = result[group[0]];
            // A lone element between separators is forced to Vertical, replacing the entry with
            // what SetElementLayout returns.
            if (group.Count < 2 && leader.ElementLayout != ElementLayoutType.Vertical)
            {
                leader = result[group[0]] = leader.SetElementLayout(ElementLayoutType.Vertical);
            }
            if (preferGroupedValue)
            {
                // Example: joining a plain element with an existing Grid group takes the values of
                // the first non-Vertical member, so the Grid values win over the leader's.
                var grouped = group.Select(i => result[i]).FirstOrDefault(e => e.ElementLayout != ElementLayoutType.Vertical);
                if (grouped != null)
                {
                    leader = grouped;
                }
            }

            var leaderCommon = leader.CommonContent;
            // Group values are compared by hash string. Items that already match the leader keep
            // the same object.
            var hash = leaderCommon.GroupHashString();
            foreach (var index in group)
            {
                var common = result[index].CommonContent;
                if (common.GroupHashString() == hash)
                {
                    continue;
                }
                // GroupValueApplyTo は State に書き込むので、元の要素の State を変えないように複製する
                common.State = common.State.Clone();
                result[index] = result[index].SetCommonContent(leaderCommon.GroupValueApplyTo(common));
            }
        }
        return result;
    }

    #endregion

    #region String

    /// <summary>
    /// 改行を LF にそろえる (CRLF, CR → LF)
    /// </summary>
    public static string GetLFString(this string value)
    {
        if (value == null)
        {
            return null;
        }
        // Order matters. Replacing "\r\n" first turns "a\r\nb" into "a\nb". Replacing "\r" first
        // would give "a\n\nb".
        return value.Replace("\r\n", "\n").Replace("\r", "\n");
    }

    /// <summary>
    /// Unicode 正規化 (NFC)。macOS のファイル名などの NFD を NFC にする。
    /// </summary>
    public static string GetNFCNormalizedString(this string value)
    {
        if (value == null)
        {
            return null;
        }
        return value.Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// 空白だけの行を除いた行
    /// </summary>
    public static string[] GetLineCompornents(this string value)
    {
        if (value == null)
        {
            return new string[0];
        }
        // Example: "a\r\n  \r\nb" gives ["a", "b"]. Kept lines are not trimmed.
        return value.GetLFString()
            .Split('\n')
            .Where(line => !string.IsNullOrWhiteSpace(line))
            .ToArray();
    }

    /// <summary>
    /// null, 空文字列, 空白だけの文字列でない
    /// </summary>
    public static bool IsValidString(this string value)
    {
        return !string.IsNullOrWhiteSpace(value);
    }

    /// <summary>
    /// http / https の絶対 URL であるか
    /// </summary>
    public static bool IsValidUrl(string url)
    {
        if (!IsValidString(url))
        {
            return false;
        }
        // The value is trimmed before parsing. Relative paths and schemes other than http and
        // https return false.
        return Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
    }

    /// <summary>
    /// 時間 (秒) を "mm:ss" (1 時間以上は "h:mm:ss") にする
    /// </summary>
    public static string ParseToTimeCode(double seconds)
    {
        // NaN, infinity and negative values all show as "00:00".
        if (double.IsNaN(seconds) || double.IsInfinity(seconds) || seconds < 0)
        {
            seconds = 0;
        }
        // Fractions are dropped, so 59.9 gives "00:59". 3725 s gives "1:02:05", and hours are not
        // capped, so 90000 s gives "25:00:00".
        var time = TimeSpan.FromSeconds(Math.Floor(seconds));
        if (time.TotalHours >= 1)
        {
            return $"{(int)time.TotalHours}:{time.Minutes:00}:{time.Seconds:00}";
        }
        return $"{time.Minutes:00}:{time.Seconds:00}";
    }

    /// <summary>
    /// 書き出し先のファイル名を決める。taken (ファイル名またはフルパス) と重ならないように
    /// "name_2.ext", "name_3.ext" ... とする。
    /// </summary>
    public static string GetCopyFilename(IEnumerable<string> taken, string directory, string filename)
    {
        var name = Path.GetFileNameWithoutExtension(filename);
        var extension = Path.GetExtension(filename);

        var candidate = filename;
        // Example: with taken = ["a.png", "a_2.png"], the loop tries a.png, then a_2.png, and
        // returns a_3.png inside directory. A filename that is not taken is kept as given.
        for (int number = 2; IsTaken(candidate); number++)
        {
            candidate = $"{name}_{number}{extension}";
        }
        return Path.Combine(directory, candidate);

        bool IsTaken(string file)
        {
            // A name counts as taken whether taken lists it bare or joined with directory.
            return taken.Contains(file) || taken.Contains(Path.Combine(directory, file));
        }
    }

    #endregion

    #region URL

    /// <summary>
    /// http / https の URL だけをブラウザで開く
    /// </summary>
    public static void SafeOpen(string url)
    {
        if (!IsValidUrl(url))
        {
            Debug.LogWarning("[Algorithm] Invalid url: " + url);
            return;
        }
        // The trimmed string that passed the check is what gets opened.
        Application.OpenURL(url.Trim());
    }

    /// <summary>
    /// url に届けば url を、届かなければ localPath (ローカルファイル) を開く
    /// </summary>
    public static async UniTask TryOpenUrlAsync(string url, string localPath)
    {
        var reachable = false;
        try
        {
            using (var request = UnityWebRequest.Get(url))
            {
                // A failed request can surface either as an exception from the await or as a
                // result other than Success. Either way reachable stays false.
                await request.SendWebRequest();
                reachable = request.result == UnityWebRequest.Result.Success;
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("[Algorithm] " + url + " is not reachable. " + e.Message);
        }

        if (reachable)
        {
            Application.OpenURL(url);
        }
        else
        {
            // Path.GetFullPath resolves a relative localPath against the current directory. Uri
            // then produces a file URI for it.
            Application.OpenURL(new Uri(Path.GetFullPath(localPath)).AbsoluteUri);
        }
    }

    #endregion

    #region Color

    /// <summary>
    /// 同じ色で透明 (alpha = 0)
    /// </summary>
    public static Color GetClearColor(this Color color)
    {
        return GetTransparentColor(color, 0f);
    }

    /// <summary>
    /// 同じ色で alpha を変える
    /// </summary>
    public static Color GetTransparentColor(this Color color, float alpha)
    {
        return new Color(color.r, color.g, color.b, alpha);
    }

    #endregion

    #region Texture / Video

    /// <summary>
    /// 横 / 縦
    /// </summary>
    public static float GetRatio(Texture2D texture)
    {
        return (float)texture.width / texture.height;
    }

    /// <summary>
    /// 再生位置 (0 … 1)
    /// </summary>
    public static float GetVideoNormalizedPosition(ref MediaPlayer player)
    {
        // A duration of zero or less gives 0. Otherwise, for example, time 30 of 120 gives 0.25,
        // clamped to the range 0 to 1.
        var duration = player.Info.GetDuration();
        if (duration <= 0)
        {
            return 0f;
        }
        return Mathf.Clamp01((float)(player.Control.GetCurrentTime() / duration));
    }

    #endregion

    #region Dispatch

    /// <summary>
    /// UniTask.Yield の後 (メインスレッドの次のフレーム) に action を呼ぶ
    /// </summary>
    public static void RunAfterUniTaskYield(Action action)
    {
        // Returns at once. The action runs after the yield, and its exceptions are not passed back
        // to the caller.
        RunAfterYieldAsync(action).Forget();
    }

    static async UniTask RunAfterYieldAsync(Action action)
    {
        await UniTask.Yield();
        action();
    }

    /// <summary>
    /// seconds 秒後に action を呼ぶ (behaviour のコルーチン)
    /// </summary>
    public static Coroutine DispatchAfter(MonoBehaviour behaviour, float seconds, Action action)
    {
        // The coroutine belongs to behaviour, so it stops if that object is deactivated or
        // destroyed. The returned handle can be passed to StopCoroutine.
        return behaviour.StartCoroutine(DispatchAfterRoutine(seconds, action));
    }

    static IEnumerator DispatchAfterRoutine(float seconds, Action action)
    {
        // WaitForSeconds runs on scaled time, so Time.timeScale changes the actual delay.
        yield return new WaitForSeconds(seconds);
        action();
    }

    /// <summary>
    /// frameCount フレーム後に action を呼ぶ (behaviour のコルーチン)
    /// </summary>
    public static Coroutine DispatchNFrame(MonoBehaviour behaviour, int frameCount, Action action)
    {
        return behaviour.StartCoroutine(DispatchNFrameRoutine(frameCount, action));
    }

    static IEnumerator DispatchNFrameRoutine(int frameCount, Action action)
    {
        // A frameCount of zero or less skips the loop, so action runs inside StartCoroutine before
        // DispatchNFrame returns.
        for (int i = 0; i < frameCount; i++)
        {
            yield return null;
        }
        action();
    }

    #endregion

    #region UI

    /// <summary>
    /// マウス位置の UI (EventSystem.RaycastAll)
    /// </summary>
    public static List<RaycastResult> GetRaycastResults()
    {
        var results = new List<RaycastResult>();
        var eventSystem = EventSystem.current;
        // Without a current EventSystem, the result is an empty list.
        if (eventSystem == null)
        {
            return results;
        }
        var pointer = new PointerEventData(eventSystem)
        {
            position = Input.mousePosition,
        };
        eventSystem.RaycastAll(pointer, results);
        return results;
    }

    /// <summary>
    /// マウス位置の UI が持つ T
    /// </summary>
    public static List<T> GetRaycastResults<T>() where T : Component
    {
        // Hits whose GameObject lacks a T are skipped, and the remaining components keep the order
        // of the hits.
        return GetRaycastResults()
            .Where(r => r.gameObject != null)
            .Select(r => r.gameObject.GetComponent<T>())
            .Where(c => c != null)
            .ToList();
    }

    /// <summary>
    /// スクリーン座標 (左下原点, Input.mousePosition と同じ) の矩形
    /// </summary>
    public static Rect GetScreenRectangle(RectTransform rectTransform)
    {
        var corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        // GetWorldCorners gives bottom-left, top-left, top-right, bottom-right. Corners 0 and 2
        // therefore span the rect, and they equal screen pixels when the canvas draws in screen
        // space.
        return Rect.MinMaxRect(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
    }

    /// <summary>
    /// GUI 座標 (左上原点, y が下向き) の矩形
    /// </summary>
    public static Rect GetCanvasRectangle(RectTransform rectTransform)
    {
        var corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);
        // Uses top-left (1) and bottom-right (3), with y flipped. Example: with Screen.height
        // 1080, corners (100,900) and (300,700) give Rect(100, 180, 200, 200).
        return new Rect(corners[1].x, Screen.height - corners[1].y, corners[3].x - corners[1].x, corners[1].y - corners[3].y);
    }

    /// <summary>
    /// child 自身の矩形だけ (子は含めない) を root のローカル座標で
    /// </summary>
    public static Bounds CalculateRelativeRectTransformBoundsWithoutChild(Transform root, RectTransform child)
    {
        var corners = new Vector3[4];
        child.GetWorldCorners(corners);

        // The bounds start at the first corner with zero size and grow to all four. For a rotated
        // child this gives the axis-aligned box around its corners, in root space.
        var bounds = new Bounds(root.InverseTransformPoint(corners[0]), Vector3.zero);
        for (int i = 1; i < corners.Length; i++)
        {
            bounds.Encapsulate(root.InverseTransformPoint(corners[i]));
        }
        return bounds;
    }

    /// <summary>
    /// トグルがオンになったら onSelected を呼ぶ
    /// </summary>
    public static void BindToggleOnSelected(IEnumerable<Toggle> toggles, Action<Toggle> onSelected)
    {
        foreach (var toggle in toggles)
        {
            var target = toggle;
            // Each listener reports its own toggle. Turning a toggle off calls nothing.
            target.onValueChanged.AddListener(isOn =>
            {
                if (isOn)
                {
                    onSelected(target);
                }
            });
        }
    }

    #endregion
}
