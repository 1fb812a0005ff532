/*
 * Declares an empty serializable component whose Start and Main hooks do nothing.
 */
using UnityEngine;

[System.Serializable]
public class CleanBackground : MonoBehaviour
{
    public virtual void Start() { }

    public virtual void Main() { }
}
