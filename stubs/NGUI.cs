// Stand-in for NGUI, the UI kit: a label that holds its text, and the listener whose onClick a tap calls.
using UnityEngine;

public class UILabel : MonoBehaviour
{
    public string text;
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    public VoidDelegate onClick;

    public static UIEventListener Get(GameObject go)
    {
        return go.GetComponent<UIEventListener>();
    }
}
