/*
 * Holds an editable version string, default 1.0, and a list.
 */
using System.Collections.Generic;
using UnityEngine;

public class VersionNo : MonoBehaviour
{
    public string Version = "1.0";
    public List<string> SupportedEnhancedGames = new List<string>();
}
