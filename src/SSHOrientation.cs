#if UNITY_EDITOR
using UnityEditor;
#endif
using UnityEngine;
public enum SSHOrientation 
{
    portrait,
    landscape
}
