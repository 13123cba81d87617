// Stand-in for the Unity engine, which can't be had here: the vector and quaternion arithmetic that
// src/ calls, done for real through System.Numerics.
using N3= System.Numerics.Vector3;
using NQ= System.Numerics.Quaternion;

namespace UnityEngine{
  public struct Vector3{
    public float x, y, z;
    public Vector3(float x, float y, float z){ this.x= x; this.y= y; this.z= z; }
    public static Vector3 zero{ get{ return new Vector3(0, 0, 0); } }
    public static Vector3 operator +(Vector3 a, Vector3 b){ return From(a.N+b.N); }
    internal N3 N{ get{ return new N3(x, y, z); } }
    internal static Vector3 From(N3 v){ return new Vector3(v.X, v.Y, v.Z); }
  }

  public struct Quaternion{
    public float x, y, z, w;
    /// <summary>Keeps the values as given, unnormalised.</summary>
    public Quaternion(float x, float y, float z, float w){ this.x= x; this.y= y; this.z= z; this.w= w; }
    public static Quaternion identity{ get{ return new Quaternion(0, 0, 0, 1); } }
    /// <summary>Degrees, applied z first, then x, then y.</summary>
    public static Quaternion Euler(Vector3 e){
      return From(NQ.CreateFromYawPitchRoll(e.y*Mathf.Deg2Rad, e.x*Mathf.Deg2Rad, e.z*Mathf.Deg2Rad));
    }
    public static Quaternion operator *(Quaternion a, Quaternion b){ return From(a.N*b.N); }
    public static Vector3 operator *(Quaternion q, Vector3 v){ return Vector3.From(N3.Transform(v.N, q.N)); }
    internal static Quaternion Inverse(Quaternion q){ return From(NQ.Inverse(q.N)); }
    internal NQ N{ get{ return new NQ(x, y, z, w); } }
    internal static Quaternion From(NQ q){ return new Quaternion(q.X, q.Y, q.Z, q.W); }
  }

  public static class Mathf{
    public const float Deg2Rad= (float)(System.Math.PI/180);
    /// <summary>t wrapped into [0, length).</summary>
    public static float Repeat(float t, float length){ return t-(float)System.Math.Floor(t/length)*length; }
    public static float Sin(float f){ return (float)System.Math.Sin(f); }
    public static float Cos(float f){ return (float)System.Math.Cos(f); }
  }
}
