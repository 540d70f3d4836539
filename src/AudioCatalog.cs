/*
 * Picks the clip and volume for a sound id from an inspector-edited list of entries. Some entries
 * also carry variant clips with their own volumes, chosen at random. For ZombieDeath the catalog
 * also avoids handing out the same clip twice in a row.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Lighthouse/Audio Catalog")]
public sealed class AudioCatalog : ScriptableObject
{
    [Serializable]
    private struct Entry
    {
        /// <summary>
        /// Lookup takes the first entry with a matching id and a non-null base clip; entries
        /// without a clip are skipped.
        /// </summary>
        public SoundId id;
        public AudioClip clip;
        public AudioClip[] variants;
        [Range(0f, 1f)] public float volume;
        [Range(0f, 1f)] public float[] variantVolumes;
    }

    /// <summary>
    /// Not serialized, so it starts out null each session.
    /// </summary>
    [NonSerialized] private AudioClip lastZombieDeath;

    [SerializeField] private Entry[] entries = Array.Empty<Entry>();

    public bool TryGet(SoundId id, out AudioClip clip, out float volume)
    {
        foreach (var entry in entries)
        {
            if (entry.id != id || !entry.clip) continue;
            clip = entry.clip;
            volume = entry.volume;
            if (entry.variants != null && entry.variants.Length > 0)
            {
                // Index 0 picks the base clip and 1..n pick variants[choice-1]. The int upper bound
                // is exclusive, so there are n+1 equal choices.
                var choice = UnityEngine.Random.Range(0, entry.variants.Length + 1);
                // Re-pick for ZombieDeath: with 2 variants there are 3 choices. If choice 1
                // repeats the last clip, adding 1 or 2 modulo 3 gives 2 or 0, never 1 again.
                if (id == SoundId.ZombieDeath)
                    if ((choice == 0 ? entry.clip : entry.variants[choice - 1]) == lastZombieDeath)
                        choice = (choice + UnityEngine.Random.Range(1, entry.variants.Length + 1)) % (entry.variants.Length + 1);
                // A variant slot that is null falls back to the base clip and base volume.
                if (choice > 0 && entry.variants[choice - 1])
                {
                    clip = entry.variants[choice - 1];
                    // A variant with no matching entry in variantVolumes keeps the base entry's
                    // volume.
                    if (entry.variantVolumes != null && choice <= entry.variantVolumes.Length)
                        volume = entry.variantVolumes[choice - 1];
                }
            }
            if (id == SoundId.ZombieDeath) lastZombieDeath = clip;
            return true;
        }

        clip = null;
        volume = 0f;
        return false;
    }
}
