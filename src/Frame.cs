/*
 * Base frame asset that holds only the id of the character shown.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "VN/Frame")]
public class Frame : ScriptableObject
{
    public string CharacterId;
}
