// Stand-in for ScriptHookVDotNet v3's entities (Entity, Ped, Vehicle, Prop), blips and models, acting on the
// small simulated world in World.cs. A vehicle holds every state that the natives in Native.cs read and write.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public abstract class Entity
    {
        private static int _nextHandle = 1;
        private Vector3 _position;

        protected Entity(Model model, Vector3 position, float heading)
        {
            Handle = _nextHandle++;
            Model = model;
            _position = position;
            Heading = heading;
            World.Entities.Add(this);
        }

        public int Handle { get; }
        public Model Model { get; internal set; }
        public virtual Vector3 Position { get => _position; set => _position = value; }
        public float Heading { get; set; }
        public bool IsPersistent { get; set; }
        public bool IsPositionFrozen { get; set; }
        public bool IsVisible { get; set; } = true;

        /// <summary>
        /// Uses the heading alone, with Z always 0, whereas ScriptHookVDotNet takes it from the
        /// entity's full rotation, so pitch counts there.
        /// </summary>
        public Vector3 ForwardVector
        {
            get
            {
                double rad = Heading * System.Math.PI / 180.0;
                return new Vector3((float)-System.Math.Sin(rad), (float)System.Math.Cos(rad), 0f);
            }
        }

        public Vector3 RightVector
        {
            get
            {
                double rad = Heading * System.Math.PI / 180.0;
                return new Vector3((float)System.Math.Cos(rad), (float)System.Math.Sin(rad), 0f);
            }
        }

        /// <summary>The blip this entity carries, or null.</summary>
        public Blip AttachedBlip => World.Blips.LastOrDefault(b => b.Entity == this);

        public bool Exists() => World.Entities.Contains(this);

        public void Delete() => World.Entities.Remove(this);

        public Blip AddBlip()
        {
            var blip = new Blip(this);
            World.Blips.Add(blip);
            return blip;
        }

        /// <summary>
        /// Moves the entity once to the owner's position plus the offset, ignoring the bone and the
        /// rotation; in the game the attached entity keeps following the bone.
        /// </summary>
        public void AttachTo(EntityBone bone, Vector3 offset, Vector3 rotation)
        {
            Position = bone.Owner.Position + offset;
        }
    }

    public sealed class EntityBone
    {
        internal EntityBone(Entity owner, string name)
        {
            Owner = owner;
            Name = name;
        }

        public Entity Owner { get; }
        public string Name { get; }
    }

    public sealed class Ped : Entity
    {
        private Vehicle _vehicle;
        private WeaponHash _weapon = WeaponHash.Unarmed;

        internal Ped(Model model) : base(model, new Vector3(), 0f)
        {
            Weapons = new WeaponCollection(this);
            Task = new TaskInvoker(this);
            Bones = new PedBoneCollection(this);
        }

        public override Vector3 Position
        {
            get => CurrentVehicle != null ? CurrentVehicle.Position : base.Position;
            set => base.Position = value;
        }

        public Vehicle CurrentVehicle => _vehicle != null && _vehicle.Exists() ? _vehicle : null;
        public bool IsInVehicle() => CurrentVehicle != null;
        public WeaponCollection Weapons { get; }
        public TaskInvoker Task { get; }
        public PedBoneCollection Bones { get; }

        /// <summary>Host side: seat the ped in a vehicle.</summary>
        public void SetIntoVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            // The seat is ignored here; the game puts the ped in the seat it is given.
            _vehicle = vehicle;
            Heading = vehicle.Heading;
        }

        public sealed class WeaponCollection
        {
            private readonly Ped _ped;
            internal WeaponCollection(Ped ped) { _ped = ped; }

            public Weapon Current => new Weapon(_ped._weapon);

            /// <summary>
            /// equipNow is ignored: the weapon becomes current at once.
            /// </summary>
            public void Select(WeaponHash hash, bool equipNow) => _ped._weapon = hash;
        }

        public sealed class TaskInvoker
        {
            private readonly Ped _ped;
            internal TaskInvoker(Ped ped) { _ped = ped; }

            /// <summary>
            /// Empty in this stub; the game plays the animation.
            /// </summary>
            public void PlayAnimation(string animDict, string animName, float blendInSpeed, float blendOutSpeed, int duration, AnimationFlags flags, float playbackRate)
            {
            }

            /// <summary>Host side: the ped steps out on the vehicle's left side.</summary>
            public void LeaveVehicle()
            {
                var vehicle = _ped.CurrentVehicle;
                if (vehicle == null) return;
                _ped._vehicle = null;
                // Happens in the same call here, while the game's leave-vehicle task takes frames
                // of animation.
                _ped.Position = vehicle.Position - vehicle.RightVector * 2f;
            }
        }

        public sealed class PedBoneCollection
        {
            private readonly Ped _ped;
            internal PedBoneCollection(Ped ped) { _ped = ped; }

            public EntityBone this[string boneName] => new EntityBone(_ped, boneName);
        }
    }

    public sealed class Weapon
    {
        internal Weapon(WeaponHash hash) { Hash = hash; }
        public WeaponHash Hash { get; }
    }

    public sealed class Vehicle : Entity
    {
        internal int PrimaryColor, SecondaryColor, PrimaryPaintType, SecondaryPaintType, PearlColor, RimColor, Colour5, Colour6;
        internal int[] CustomPrimary = new int[3], CustomSecondary = new int[3];
        internal bool IsPrimaryCustom, IsSecondaryCustom;
        internal readonly bool[] Extras = new bool[15];
        internal int PlateIndex;
        internal readonly Dictionary<int, int> ModIndex = new Dictionary<int, int>();
        internal readonly HashSet<int> ModVariation = new HashSet<int>();
        internal readonly HashSet<int> ToggleMods = new HashSet<int>();
        internal bool TyresCanBurst = true;
        internal int[] TyreSmoke = { 255, 255, 255 };
        internal int XenonColor = -1;
        internal readonly bool[] Neons = new bool[4];
        internal int[] NeonColor = { 255, 0, 255 };
        internal int RoofState;
        internal int Lights;
        internal string RadioStation;

        private Vehicle(Model model, Vector3 position, float heading) : base(model, position, heading)
        {
            // The plate comes from the handle instead of the game's random plate: handle 2 gives 2
            // × 7919 = 15838, printed as 00015838.
            Mods = new VehicleModCollection { LicensePlate = (Handle * 7919 % 100000000).ToString("D8"), Owner = this };
        }

        public static Vehicle Create(Model model, Vector3 position, float heading)
        {
            if (!model.IsVehicle || !model.IsLoaded) return null;
            return new Vehicle(model, position, heading);
        }

        public VehicleModCollection Mods { get; }
        public float DirtLevel { get; set; }
        public float FuelLevel { get; set; } = 65f;
        public float SteeringAngle { get; set; }
        public VehicleLockStatus LockStatus { get; set; } = VehicleLockStatus.Unlocked;
        public void SoundHorn(int duration) { }
    }

    public sealed class VehicleModCollection
    {
        internal bool HasModKit;
        public string LicensePlate { get; set; }
        public VehicleWindowTint WindowTint { get; set; }
        public int Livery { get; set; } = -1;
        internal Vehicle Owner;
        private VehicleWheelType _wheelType;

        // As in the game, a new wheel type takes off the wheel mods (front 23, rear 24).
        public VehicleWheelType WheelType
        {
            get => _wheelType;
            set
            {
                if (value != _wheelType) foreach (int wheel in new[] { 23, 24 }) { Owner.ModIndex.Remove(wheel); Owner.ModVariation.Remove(wheel); }
                _wheelType = value;
            }
        }

        public void InstallModKit() => HasModKit = true;
    }

    public sealed class Prop : Entity
    {
        private Prop(Model model, Vector3 position) : base(model, position, 0f) { }

        /// <summary>
        /// dynamic and placeOnGround are ignored; the prop stays exactly at the given position.
        /// </summary>
        public static Prop Create(Model model, Vector3 position, bool dynamic, bool placeOnGround)
        {
            if (!model.IsLoaded) return null;
            return new Prop(model, position);
        }
    }

    public sealed class Blip
    {
        internal Blip(Entity entity)
        {
            Entity = entity;
            // The blip keeps the entity's position from the moment it was made; in the game an
            // entity's blip follows the entity.
            Position = entity.Position;
        }

        internal Entity Entity { get; }
        public BlipSprite Sprite { get; set; }
        public BlipColor Color { get; set; }
        public string Name { get; set; }
        public float Scale { get; set; } = 1f;
        public bool IsShortRange { get; set; }
        public Vector3 Position { get; set; }

        public bool Exists() => World.Blips.Contains(this);

        public void Delete() => World.Blips.Remove(this);
    }

    public struct Model
    {
        private enum Kind { Car, Bicycle, Helicopter, Ped, Prop }

        // The models this world knows: name, kind and size (width, length, height).
        private static readonly Dictionary<int, (string name, Kind kind, Vector3 size)> Known = new[]
        {
            ("adder", Kind.Car, new Vector3(2.1f, 4.7f, 1.2f)),
            ("bmx", Kind.Bicycle, new Vector3(0.6f, 1.8f, 1.1f)),
            ("maverick", Kind.Helicopter, new Vector3(3.2f, 13.0f, 3.8f)),
            ("player_zero", Kind.Ped, new Vector3(0.6f, 0.4f, 1.8f)),
            ("player_one", Kind.Ped, new Vector3(0.6f, 0.4f, 1.8f)),
            ("player_two", Kind.Ped, new Vector3(0.6f, 0.4f, 1.8f)),
            ("a_m_y_skater_01", Kind.Ped, new Vector3(0.6f, 0.4f, 1.7f)),
            ("lr_prop_carkey_fob", Kind.Prop, new Vector3(0.05f, 0.1f, 0.02f)),
        }.ToDictionary(m => HashOf(m.Item1), m => (m.Item1, m.Item2, m.Item3));

        internal static readonly HashSet<int> Loaded = new HashSet<int>();

        public Model(int hash) { Hash = hash; }

        public Model(string name) : this(HashOf(name)) { }

        public int Hash { get; }
        internal bool IsInCdImage => Known.ContainsKey(Hash);
        public bool IsLoaded => Loaded.Contains(Hash);
        public bool IsHelicopter => IsKind(Kind.Helicopter);
        public bool IsPlane => false;
        internal bool IsBicycle => IsKind(Kind.Bicycle);
        internal bool IsVehicle => IsKind(Kind.Car) || IsKind(Kind.Bicycle) || IsKind(Kind.Helicopter);

        public bool Request(int timeout)
        {
            // Loads at once and ignores the timeout; the game streams the model in over frames and
            // can time out.
            if (IsInCdImage) Loaded.Add(Hash);
            return IsLoaded;
        }

        public void MarkAsNoLongerNeeded() => Loaded.Remove(Hash);

        public void GetDimensions(out Vector3 minimum, out Vector3 maximum)
        {
            Vector3 size = Known.TryGetValue(Hash, out var m) ? m.size : new Vector3();
            minimum = new Vector3(-size.X / 2, -size.Y / 2, 0f);
            maximum = new Vector3(size.X / 2, size.Y / 2, size.Z);
        }

        private bool IsKind(Kind kind) => Known.TryGetValue(Hash, out var m) && m.kind == kind;

        // The game's name hash: Jenkins one-at-a-time over the lower-case name.
        private static int HashOf(string name)
        {
            uint h = 0;
            foreach (char c in name.ToLowerInvariant())
            {
                h += c;
                h += h << 10;
                h ^= h >> 6;
            }
            h += h << 3;
            h ^= h >> 11;
            h += h << 15;
            return unchecked((int)h);
        }

        public override string ToString() => Known.TryGetValue(Hash, out var m) ? m.name : Hash.ToString();
    }
}
