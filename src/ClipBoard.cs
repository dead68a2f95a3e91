/*
 * Copies a string to the system clipboard through GUIUtility.systemCopyBuffer.
 */
using UnityEngine;

/// <summary>
/// クリップボードへのコピー
/// </summary>
public static class ClipBoard
{
    public static void ExportString(string text)
    {
        GUIUtility.systemCopyBuffer = text;
    }
}
