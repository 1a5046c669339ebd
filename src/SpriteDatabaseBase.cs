/*
 * Asset that maps string ids to sprites, building a dictionary from the serialized entry list on
 * the first lookup and reusing it afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteDatabaseBase : ScriptableObject
{
    [System.Serializable]
    public class SpriteEntry
    {
        public string id;
        public Sprite sprite;
    }

    [SerializeField]
    private List<SpriteEntry> sprites;

    private Dictionary<string, Sprite> cache;

    public Sprite Get(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            // Null or empty ids return null without building the cache.
            return null;
        }

        if (cache == null)
        {
            cache = new Dictionary<string, Sprite>();
            foreach (var entry in sprites)
            {
                // Duplicate ids keep the last entry's sprite, and later edits to the list do not
                // rebuild the cache.
                cache[entry.id] = entry.sprite;
            }
        }

        if (!cache.TryGetValue(id, out var sprite))
        {
            return null;
        }

        return sprite;
    }
}
