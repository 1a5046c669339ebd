/*
 * Character sprite asset: SpriteDatabaseBase unchanged, under its own create-menu entry.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "VN/Character Sprite Database")]
public class CharacterSpriteDatabase : SpriteDatabaseBase
{
}
