// Stand-in for ScriptHookVDotNet v3's World and GameplayCamera: a flat world at height 0 that holds the
// entities and blips; raycasts hit the first vehicle on the segment, else the ground.
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public static class World
    {
        internal static readonly List<Entity> Entities = new List<Entity>();
        internal static readonly List<Blip> Blips = new List<Blip>();
        private const float GroundHeight = 0f;

        public static Vehicle[] GetAllVehicles() => Entities.OfType<Vehicle>().ToArray();

        /// <summary>
        /// In this stub every position reports ground at height 0 and always succeeds. In the game
        /// this call can fail where the ground is not loaded.
        /// </summary>
        public static bool GetGroundHeight(Vector3 position, out float height)
        {
            height = GroundHeight;
            return true;
        }

        public static Vehicle GetClosestVehicle(Vector3 position, float radius) => Closest(Entities.OfType<Vehicle>(), position, radius);

        public static Ped GetClosestPed(Vector3 position, float radius) => Closest(Entities.OfType<Ped>(), position, radius);

        /// <summary>Host side too: the entity nearest the position, within radius.</summary>
        public static T Closest<T>(IEnumerable<T> entities, Vector3 position, float radius) where T : Entity
        {
            return entities.Select(e => (e, d: (e.Position - position).Length()))
                .Where(x => x.d <= radius).OrderBy(x => x.d).Select(x => x.e).FirstOrDefault();
        }

        /// <summary>
        /// The options flags are ignored, and only vehicles and the ground can be hit. Each vehicle
        /// counts as a sphere around its position, with radius half its model's box diagonal,
        /// rather than the collision shape the game uses.
        /// </summary>
        public static RaycastResult Raycast(Vector3 source, Vector3 target, IntersectFlags options, Entity ignoreEntity = null)
        {
            Vector3 d = target - source;
            float lengthSquared = d.X * d.X + d.Y * d.Y + d.Z * d.Z;
            Vehicle hitVehicle = null;
            float hitT = float.MaxValue;
            foreach (var vehicle in Entities.OfType<Vehicle>().Where(v => v != ignoreEntity))
            {
                vehicle.Model.GetDimensions(out var min, out var max);
                Vector3 toCenter = vehicle.Position - source;
                float t = lengthSquared > 0 ? System.Math.Max(0f, System.Math.Min(1f, (toCenter.X * d.X + toCenter.Y * d.Y + toCenter.Z * d.Z) / lengthSquared)) : 0f;
                if ((source + d * t - vehicle.Position).Length() <= (max - min).Length() / 2 && t < hitT)
                {
                    hitT = t;
                    hitVehicle = vehicle;
                }
            }
            if (hitVehicle != null) return new RaycastResult(true, hitVehicle, source + d * hitT);
            if ((source.Z - GroundHeight) * (target.Z - GroundHeight) <= 0 && source.Z != target.Z)
                return new RaycastResult(true, null, source + d * ((source.Z - GroundHeight) / (source.Z - target.Z)));
            return new RaycastResult(false, null, new Vector3());
        }
    }

    public struct RaycastResult
    {
        internal RaycastResult(bool didHit, Entity hitEntity, Vector3 hitPosition)
        {
            DidHit = didHit;
            HitEntity = hitEntity;
            HitPosition = hitPosition;
        }

        public bool DidHit { get; }
        public Entity HitEntity { get; }
        public Vector3 HitPosition { get; }
    }

    public static class GameplayCamera
    {
        // The camera sits at the player's head and looks the way the player faces.
        public static Vector3 Position => Game.Player.Character.Position + new Vector3(0f, 0f, 1f);
        public static Vector3 Direction => Game.Player.Character.ForwardVector;
    }

    public enum VehicleLockStatus { None, Unlocked, Locked }
    public enum VehicleWindowTint { None }
    public enum VehicleWheelType { Sport }
    public enum VehicleSeat { Driver = -1 }
    public enum BlipSprite { PersonalVehicleCar }
    public enum BlipColor { Blue, Green, Yellow }
    public enum WeaponHash : uint { Unarmed }
    public enum AnimationFlags { None }
    public enum IntersectFlags { Everything = 511 }
    public enum Control { FrontendDown, FrontendUp, FrontendRight, FrontendAccept, FrontendCancel, FrontendX, FrontendRb }
}
