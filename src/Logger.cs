/*
 * Static logging gate over Unity's Debug.Log: nothing is written unless enable is set, null
 * messages are dropped, and messages over 16000 characters are written as consecutive chunks.
 */
using UnityEngine;
using System.Collections.Generic;

public class Logger : MonoBehaviour
{
    public static bool enable = false;
    public static void Log (object message)
    {
        if (!enable)
            return;
        if (message != null) {
            if (message.ToString().Length > 16000) {
                List<string> chunks = ChunksUpto (message.ToString (), 16000);
                for (int i=0; i<chunks.Count; i++) {
                    Debug.Log (chunks [i]);
                }
            } else {
                Debug.Log (message);
            }
        }
    }

    private static List<string> ChunksUpto(string str, int maxChunkSize)
    {
        List<string> strs = new List<string>();

        // Example: a 40000-character string gives chunks of 16000, 16000 and 8000; Mathf.Min trims
        // the last chunk's length.
        for (int i = 0; i < str.Length; i += maxChunkSize)
        {
            strs.Add(str.Substring(i, Mathf.Min(maxChunkSize, str.Length - i)));
        }

        return strs;
    }
}
