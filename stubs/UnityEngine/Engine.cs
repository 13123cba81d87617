// Stand-in for the Unity engine, which can't be had here: the scene's lifecycle that Unity runs, the
// platform and the Java bridge, with only the members that src/ and example/ call.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine{
  /// <summary>
  /// The host's handle on the stand-in: a fresh scene, then one frame a call. The first frame loads
  /// the scene built so far: Awake for every active script, then as each frame Start once and Update.
  /// </summary>
  public static class Engine{
    /// <summary>Seconds a frame: frame n runs at Time.time = n*Step.</summary>
    public const float Step= 0.02f;
    internal static readonly List<GameObject> Objects= new List<GameObject>();
    private static bool Loaded;
    private static int Frames;

    public static void NewScene(){
      Objects.Clear();
      AndroidJavaClass.Statics.Clear();
      Loaded= false;
      Frames= 0;
      Time.time= 0;
      Application.platform= RuntimePlatform.LinuxEditor;
      Screen.fullScreen= true;
      Screen.sleepTimeout= 0;
    }
    public static void RunFrame(){
      if(!Loaded){
        Loaded= true;
        WakeAll();
      }
      Time.time= ++Frames*Step;
      List<MonoBehaviour> scripts= Active();
      foreach(MonoBehaviour s in scripts)
        if(!s.Started){ s.Started= true; s.Run("Start"); }
      foreach(MonoBehaviour s in scripts)
        if(Objects.Contains(s.gameObject) && s.gameObject.activeInHierarchy) s.Run("Update");
    }
    /// <summary>Awake, once, for every script that is active in the loaded scene.</summary>
    internal static void WakeAll(){
      if(!Loaded) return;
      foreach(MonoBehaviour s in Active())
        if(!s.Awoken){ s.Awoken= true; s.Run("Awake"); }
    }
    private static List<MonoBehaviour> Active(){
      return Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.Components.OfType<MonoBehaviour>()).ToList();
    }
  }

  public static class Time{
    public static float time{ get; internal set; }
  }

  public enum RuntimePlatform{ LinuxEditor, Android }

  public static class Application{
    /// <summary>Set by the host before the scene starts.</summary>
    public static RuntimePlatform platform;
  }

  public static class Screen{
    public static bool fullScreen;
    public static int sleepTimeout;
  }

  public static class SleepTimeout{
    public const int NeverSleep= -1;
  }

  public static class Debug{
    public static void Log(object message){ System.Console.WriteLine(message); }
    public static void Break(){ System.Console.WriteLine("Debug.Break: the editor pauses here"); }
  }

  /// <summary>A Java class: its static fields are the objects that the host set on it.</summary>
  public class AndroidJavaClass{
    internal static readonly Dictionary<string, object> Statics= new Dictionary<string, object>();
    private readonly string ClassName;
    public AndroidJavaClass(string className){ ClassName= className; }
    public T GetStatic<T>(string fieldName){ return (T)Statics[ClassName+"."+fieldName]; }
    public void SetStatic<T>(string fieldName, T val){ Statics[ClassName+"."+fieldName]= val; }
  }

  /// <summary>A Java object: here a .NET object of the host's, whose methods Call reaches by name.</summary>
  public class AndroidJavaObject{
    private readonly object Target;
    public AndroidJavaObject(object target){ Target= target; }
    public T Call<T>(string methodName, params object[] args){
      return (T)Target.GetType().GetMethod(methodName).Invoke(Target, args);
    }
  }
}
