/*
 * Holds build metadata read from a JSON text asset named UnityCloudBuildManifest in Resources.
 * Load parses it with JsonUtility, which fills the private serialized fields by name, and the
 * read-only properties expose those fields. If loading or parsing throws, Load logs the exception
 * and returns a manifest with empty strings, the current time written in UTC and the running Unity
 * version.
 */
using UnityEngine;
using System;

[Serializable]
public class BuildManifest
{
    [SerializeField]
    private string scmCommitId = string.Empty;

    [SerializeField]
    private string scmBranch = string.Empty;

    [SerializeField]
    private string buildNumber = string.Empty;

    [SerializeField]
    private string buildStartTime = string.Empty;

    [SerializeField]
    private string projectId = string.Empty;

    [SerializeField]
    private string bundleId = string.Empty;

    [SerializeField]
    private string unityVersion = string.Empty;

    [SerializeField]
    private string xcodeVersion = string.Empty;

    [SerializeField]
    private string cloudBuildTargetName = string.Empty;

    public string CommitId => scmCommitId;
    public string Branch => scmBranch;
    public string BuildNumber => buildNumber;
    /// <summary>
    /// Parsed again on each access, and DateTime.Parse throws if the stored text is not a date. The
    /// parsed value has an unspecified kind, which ToLocalTime treats as UTC, so the UTC string
    /// written by the catch branch comes back as local time.
    /// </summary>
    public DateTime BuildStartTime => DateTime.Parse(buildStartTime).ToLocalTime();

    public string ProjectId => projectId;
    public string BundleId => bundleId;
    public string UnityVersion => unityVersion;
    public string XcodeVersion => xcodeVersion;
    public string CloudBuildTargetName => cloudBuildTargetName;

    private static readonly string TimeFormat = "yyyy/MM/dd HH:mm:ss";
    public string GetBuildStartTime()
    {
        return BuildStartTime.ToString(TimeFormat);
    }

    private static string GetBuildTimeString(DateTime dateTime)
    {
        return dateTime.ToUniversalTime().ToString(TimeFormat);
    }

    public static BuildManifest Load()
    {
        try
        {
            var text = Resources.Load<TextAsset>("UnityCloudBuildManifest");
            // A missing asset leaves text null, so this access throws and control moves to the
            // catch.
            Debug.Log("[BuildManifest]\n" + text.text);
            return JsonUtility.FromJson<BuildManifest>(text.text);
        }
        catch(Exception e)
        {
            Debug.LogException(e);
            return new BuildManifest
            {
                scmCommitId = "",
                scmBranch = "",
                buildNumber = "",
                buildStartTime = GetBuildTimeString(DateTime.Now),
                projectId = "",
                bundleId = "",
                unityVersion = Application.unityVersion,
                xcodeVersion = "",
                cloudBuildTargetName = ""
            };
        }

    }
}
