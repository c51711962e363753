/*
 * Stores bundle version and build number values as serialized component fields.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RuntimePlayerSettings : MonoBehaviour
{
    public string bundleVersion;
    public int androidBundleVersionCode;
    public string iosBuildNumber;
}
