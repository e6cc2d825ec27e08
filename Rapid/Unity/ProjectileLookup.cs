/*
 * Maps projectile ids to integer codes and codes to ricochet effects. Ids, Codes and
 * RicochetEffects are parallel lists: entry i of each belongs to the same projectile. Initialize
 * must run before OnRicochet. It builds CodeToIndex, a list indexed directly by code that gives
 * the entry's position, so a ricochet costs one list lookup. Find searches the ids linearly.
 */
using UnityEngine;
using System.Collections.Generic;
using Rapid.Game;
using Rapid.Collections;

namespace Rapid.Unity {
    [System.Serializable]
    public class ProjectileLookup : IStringLookup<int>
    {
        public List<string> Ids;
        public List<int> Codes;
        public List<MultiEffect> RicochetEffects;

        // Projectile code -> index lookup. Codes above 1000 are not allowed.
        public List<int> CodeToIndex { get; protected set; }

        /// <summary>
        /// A null or empty list is replaced by null and reports false, so later callers test only
        /// for null. Otherwise each effect gets a TryInitialize call, whatever its result.
        /// </summary>
        internal static bool TryInitializeEffects(ref List<MultiEffect> effects, object sender)
        {
            if (effects == null || effects.Count == 0) {
                effects = null;
                return false;
            }
            for (int i = 0; i < effects.Count; i++)
                effects[i].TryInitialize(sender);
            return true;
        }
        public void Initialize()
        {
            if (CodeToIndex == null)
                CodeToIndex = new List<int>(Mathr.NextPowerOfTwo(Codes.Count));
            for (int j = 0; j < Codes.Count; j++)
            {
                int code = Codes[j];
                if (code > 1000)
                    throw new System.Exception("To high code indices is not allowed (>1000): " + code);
                // Grows the list with zeros until the code is a valid index. For example, Codes
                // [3, 7] give a length of 8 with [3] = 0 and [7] = 1. Every other slot holds 0, so
                // an unlisted code in range picks the first effect. A negative code passes the
                // limit check and then fails at the assignment below.
                while (CodeToIndex.Count <= code)
                    CodeToIndex.Add(0);
            }
            for (int j = 0; j < Codes.Count; j++) {
                // If a code appears twice, the later position wins.
                CodeToIndex[Codes[j]] = j;
            }
            TryInitializeEffects(ref RicochetEffects, null);
        }
        public int Find(string id)
        {
            // Gives the code of the first matching id; an id that is absent throws.
            for (int i = 0; i < Ids.Count; i++)
                if (Ids[i] == id)
                    return Codes[i];
            throw new System.Exception("Could not find projectile code \"" + id + "\"");
        }
        public void OnRicochet(int projectileCode, ref RaycastHit hit)
        {
            OnRicochet(projectileCode, hit.point, hit.normal);
        }
        public void OnRicochet(int projectileCode, Vector3 point, Vector3 normal)
        {
            // Out-of-range codes, negative ones included, are ignored silently, and so is every
            // code when there are no ricochet effects.
            if (projectileCode < 0 || projectileCode >= CodeToIndex.Count || RicochetEffects == null)
                return;
            // RicochetEffects is indexed by list position, so it needs at least as many entries as
            // the positions stored in CodeToIndex.
            MultiEffect effect = RicochetEffects[CodeToIndex[projectileCode]];
            // The rotation turns the effect's up axis onto the surface normal.
            effect.Spawn(point, Quaternion.FromToRotation(Vector3.up, normal));
        }
    }
}
