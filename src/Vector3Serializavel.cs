/*
 * Copies a game Vector3 into a struct of settable X, Y, Z properties for Newtonsoft.Json; implicit
 * operators convert both ways by copying the three components.
 */
using Newtonsoft.Json;
using GTA.Math;
using GTA;

namespace VehiclePersistence
{
    public struct Vector3Serializavel
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Z { get; set; }

        public Vector3Serializavel(Vector3 v)
        {
            X = v.X;
            Y = v.Y;
            Z = v.Z;
        }

        public Vector3 ParaVector3() => new Vector3(X, Y, Z);

        public static implicit operator Vector3(Vector3Serializavel v) => v.ParaVector3();
        public static implicit operator Vector3Serializavel(Vector3 v) => new Vector3Serializavel(v);
    }
}
