/*
 * Serializable route entry: controller type name, method, URL path pattern.
 */
using UnityEngine;

[System.Serializable]
public class HttpRooter
{
    public string Neme;
    public ReqestMethodType ReqestMethod;
    public string Path;
}
