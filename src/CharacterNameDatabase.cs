/*
 * An asset that maps character ids to a display name and a colour. The first lookup copies the
 * names list into a dictionary, and every later lookup reads only that dictionary.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "VN/Character Name Database")]
public class CharacterNameDatabase : ScriptableObject
{
    [System.Serializable]
    public class NameEntry
    {
        public string id;
        public string displayName;
        public Color color = Color.white;
    }

    [SerializeField]
    private List<NameEntry> names;

    private Dictionary<string, NameEntry> cache;

    public NameEntry Get(string id)
    {
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        // Built only once, so later changes to names are not seen; with duplicate ids, the last
        // entry wins.
        if (cache == null)
        {
            cache = new Dictionary<string, NameEntry>();
            foreach (var entry in names)
            {
                cache[entry.id] = entry;
            }
        }

        if (!cache.TryGetValue(id, out var nameEntry))
        {
            return null;
        }

        return nameEntry;
    }
}
