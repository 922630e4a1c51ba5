// Stand-in for the device's share sheet plug-in (NativeShare), written for this project: it logs what is shared.
using UnityEngine;

public class NativeShare : MonoBehaviour {
    public void Share(string body, string filePath, string url, string subject) {
        Debug.Log("Share: body \"" + body + "\", file " + filePath + ", url " + url + ", subject \"" + subject + "\"");
    }
}
