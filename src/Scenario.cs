/*
 * Asset holding the ordered list of frames that FramesController steps through.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "VN/Scenario")]
public class Scenario : ScriptableObject
{
    public List<Frame> Frames;
}
