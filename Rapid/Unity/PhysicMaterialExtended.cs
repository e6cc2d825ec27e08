/*
 * Holds per-material collision and projectile-hit effects and picks one by force. Ascending
 * threshold arrays run parallel to the effect arrays, so the index of the first threshold a force
 * does not exceed selects the effect. Initialize must run first: it turns empty effect arrays into
 * null and drops thresholds that lack effects, and the spawn methods then treat null as nothing to
 * spawn. InitializeProjectileLookup then maps projectile codes to hit-effect indices for
 * OnProjectileHit.
 */
namespace Rapid.Unity {
   using System;
   using UnityEngine;
   using Rapid.Collections;
   using Game;

   [Serializable]
   public class PhysicMaterialExtended : ScriptableObject, IResource {
      #region properties

      public string Name { get { return Material.name; } set { Material.name = value; } }

      public                  string                  Id                               { get { return Material.name; } }

      #endregion

      #region data
      public PhysicMaterial      Material                            = null;
      /// <summary>
      /// Parallel to CollisionEffects: threshold a selects effect a, so it may be no longer than
      /// that array.
      /// </summary>
      public float[]             CollisionImpactThresholds           = null;
      public MultiEffect[]       CollisionEffects                    = null;
      /// <summary>
      /// Same pairing for sliding contacts with CollisionDragEffects.
      /// </summary>
      public float[]             CollisionDragThresholds             = null;
      public MultiEffect[]       CollisionDragEffects                = null;
      public MultiEffect[]       ProjectileHitEffects                = null;
      #endregion

      /// <summary>
      /// Built at runtime by InitializeProjectileLookup and indexed by projectile code, not
      /// serialized.
      /// </summary>
      [SerializeIgnore]
      public int[]               ProjectileHitLookup                 { get; set; }
      public bool                ProjectilesBounce                   = true;

      #region methods
      internal static bool TryInitializeEffects(ref MultiEffect[] effects, object sender) {
         // An empty array is treated like a missing one and set to null through the ref, so later
         // null checks cover both.
         if(effects == null || effects.Length == 0) {
            effects     = null;
            return false;
         }
         for(int a = 0; a < effects.Length; a++) {
            effects[a].TryInitialize(sender);
         }
         return true;
      }

      public virtual void Initialize() {
         // Thresholds are dropped along with their effects; callers check the effect array first.
         if(!TryInitializeEffects(ref CollisionEffects, null)) {
            CollisionImpactThresholds = null;
         }
         if(!TryInitializeEffects(ref CollisionDragEffects, null)) {
            CollisionDragThresholds = null;
         }
         TryInitializeEffects(ref ProjectileHitEffects, null);
      }

      public void InitializeProjectileLookup(IStringLookup<int> codeLookup) {
         // Needs ProjectileHitEffects non-null after Initialize, and every code from codeLookup
         // must be below its length; codes never assigned keep 0 and so map to the first effect.
         ProjectileHitLookup = new int[ProjectileHitEffects.Length];

         for(int a = 0; a < ProjectileHitEffects.Length; a++) {
            // Example: if effect 0 has code 1 and effect 1 has code 0, the lookup becomes {1, 0}.
            ProjectileHitLookup[codeLookup.Find(ProjectileHitEffects[a].Id)] = a;
         }
      }

      public virtual void Collide(Collision collision) {
         if(CollisionEffects == null) return;
         Vector3 relVel                      = collision.relativeVelocity;

         // Without impact thresholds every contact gets effect 0, with no drag check.
         if(CollisionImpactThresholds == null) {
            for(int a = 0; a < collision.contacts.Length; a++) {
               Vector3 normal             = collision.contacts[a].normal;
               CollisionEffects[0].Spawn(collision.contacts[a].point, Quaternion.FromToRotation(Vector3.up, normal));
            }
         }else{ 
            for(int a = 0; a < collision.contacts.Length; a++) {
               Vector3 normal          = collision.contacts[a].normal;
               // Impact is the relative velocity along the contact normal; drag comes from
               // VMath.GetDrag on the same pair.
               float impactForce      = relVel.Dot(normal);
               float dragForce        = VMath.GetDrag(relVel, normal);
               // Rotates the effect's up axis onto the contact normal.
               Quaternion rot          = Quaternion.FromToRotation(Vector3.up, normal);
               // The larger of the two decides whether the contact counts as a slide or a hit.
               if(dragForce > impactForce) {
                  int dragIndex               = GetDragIndex(dragForce);
                  // A -1 index means the force exceeds every threshold, so nothing spawns.
                  if(dragIndex >= 0 && CollisionDragEffects != null) {
                     CollisionDragEffects[dragIndex].Spawn(collision.contacts[a].point, rot);
                  }
               }else{
                  int impactIndex             = GetImpactIndex(impactForce);
                  if(impactIndex >= 0) {
                     CollisionEffects[impactIndex].Spawn(collision.contacts[a].point, rot);
                  }
               }
            }
         }
      }

      public void OnImpact(Vector3 point, Vector3 normal, float impactForce) {
         if(CollisionEffects == null) return;
         if(CollisionImpactThresholds == null) {
            CollisionEffects[0].Spawn(point, Quaternion.FromToRotation(Vector3.up, normal));
         }else {
            int index         = GetImpactIndex(impactForce);
            if(index >= 0) {
               CollisionEffects[index].Spawn(point, Quaternion.FromToRotation(Vector3.up, normal));
            }
         }
      }

      public void OnDrag(Vector3 point, Vector3 normal, float dragForce) {
         if(CollisionDragEffects == null) return;
         if(CollisionDragThresholds == null) {
            CollisionDragEffects[0].Spawn(point, Quaternion.FromToRotation(Vector3.up, normal));
         }else {
            int index         = GetDragIndex(dragForce);
            if(index >= 0) {
               CollisionDragEffects[index].Spawn(point, Quaternion.FromToRotation(Vector3.up, normal));
            }
         }
      }

      public MultiEffect GetImpactEffect(float impactForce) {
         if(CollisionEffects == null) return null;

         int index = GetImpactIndex(impactForce);

         // Null when there are no effects or the force is above the last threshold.
         return index < 0 ? null : CollisionEffects[index];
      }
      public MultiEffect GetSlideEffect(float dragForce) {
         if(CollisionDragEffects == null) return null;

         int index = GetDragIndex(dragForce);

         return index < 0 ? null : CollisionDragEffects[index];
      }

      /// <summary>
      /// The thresholds must be ascending, and the first threshold at or above the force wins. For
      /// example, with {2, 5, 10} a force of 4 gives index 1, while a force of 12 gives -1 and no
      /// effect. Without thresholds the index is 0.
      /// </summary>
      public int GetImpactIndex(float impactForce) {
         if(CollisionImpactThresholds == null) return 0;
         for(int a = 0; a < CollisionImpactThresholds.Length; a++) {
            float threshold = CollisionImpactThresholds[a];

            if(impactForce <= threshold) {
               return a;
            }
         }
         return -1;
      }
      /// <summary>
      /// Same rule as GetImpactIndex, over CollisionDragThresholds.
      /// </summary>
      public int GetDragIndex(float dragForce) {
         if(CollisionDragThresholds == null) return 0;
         for(int a = 0; a < CollisionDragThresholds.Length; a++) {
            float threshold = CollisionDragThresholds[a];
            if(dragForce <= threshold) {
               return a;
            }
         }
         return -1;
      }

      public void OnProjectileHit(int projectileCode, Vector3 point, Quaternion rotation) {
         if(ProjectileHitEffects == null) return;
         // A negative code falls back to the first hit effect.
         if(projectileCode < 0) {
            ProjectileHitEffects[0].Spawn(point, rotation);
         } else {
            int index                  = ProjectileHitLookup[projectileCode];

            // The lookup yields an effect index, bounded here before use; the code itself must
            // fall within the lookup array.
            if(index >= 0 && index < ProjectileHitEffects.Length) {
               ProjectileHitEffects[index].Spawn(point, rotation);
            }
         }
      }

      #endregion
   }
}
