/*
 * Records in exploded that Exploded was called; nothing here clears it.
 */
using UnityEngine;

public class Camera_point : MonoBehaviour
{
    public bool exploded;

    public void Exploded()
    {
        exploded = true;
    }
}
