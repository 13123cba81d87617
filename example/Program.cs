using UnityEngine;

/// <summary>
/// The host's part: builds the scene that Unity would load, runs its frames and prints what a viewer
/// would see after the last one. With no argument, or a frame count, it is the desktop demo; with a
/// file of commands, the Android host.
/// </summary>
public static class Program{
  /// <summary>Joints by Postur's field names, joint 0 being the model's root.</summary>
  public static readonly string[] JointNames= { "Base", "Hips", "Spin", "Ches", "Neck", "Head",
    "UarmL", "UarmR", "LarmL", "LarmR", "HandL", "HandR", "UlegL", "UlegR", "LlegL", "LlegR", "FootL", "FootR" };
  private static readonly int[] Parents= { 0, 0, 1, 2, 3, 4, 3, 3, 6, 7, 8, 9, 1, 1, 12, 13, 14, 15 };
  // Each joint's offset from its parent.
  private static readonly float[,] Offsets= { {0, 0, 0}, {0, 1, 0}, {0, 0.1f, 0}, {0, 0.2f, 0}, {0, 0.2f, 0},
    {0, 0.1f, 0}, {-0.2f, 0.1f, 0}, {0.2f, 0.1f, 0}, {-0.3f, 0, 0}, {0.3f, 0, 0}, {-0.2f, 0, 0}, {0.2f, 0, 0},
    {-0.1f, 0, 0}, {0.1f, 0, 0}, {0, -0.5f, 0}, {0, -0.5f, 0}, {0, -0.4f, 0.1f}, {0, -0.4f, 0.1f} };

  public static void Main(string[] args){
    int frames= 125;
    HostActivity host= null;
    if(args.Length > 0 && !int.TryParse(args[0], out frames))
      host= new HostActivity(System.IO.File.ReadAllLines(args[0]));
    Plugin plugin= NewScene(host);
    if(host == null){
      for(int i= 0; i < frames; i++) Engine.RunFrame();
    }else{
      do Engine.RunFrame(); while(!host.Done);
    }
    Print(plugin);
  }

  /// <summary>
  /// A fresh scene: PluginDummy with Plugin, its camera, and three models, each turned 90 degrees
  /// about y and standing 1 unit apart along x. With a host, the platform is Android.
  /// </summary>
  public static Plugin NewScene(HostActivity host){
    Engine.NewScene();
    if(host != null){
      Application.platform= RuntimePlatform.Android;
      new AndroidJavaClass("com.unity3d.player.UnityPlayer").SetStatic("currentActivity", new AndroidJavaObject(host));
    }
    Plugin plugin= new GameObject("PluginDummy").AddComponent<Plugin>();
    plugin.MainCamera= new GameObject("Main Camera");
    plugin.MainCamera.AddComponent<Camera>();
    plugin.AllModels= new GameObject[3];
    for(int m= 0; m < plugin.AllModels.Length; m++){
      GameObject root= new GameObject("Model"+m);
      Postur postur= root.AddComponent<Postur>();
      for(int i= 1; i < Postur.NumJoints; i++){
        Transform joint= new GameObject(JointNames[i]).transform;
        joint.parent= Joint(postur, Parents[i]);
        joint.localPosition= new Vector3(Offsets[i, 0], Offsets[i, 1], Offsets[i, 2]);
        typeof(Postur).GetField(JointNames[i]).SetValue(postur, joint);
      }
      // The root is placed last, so its turn leaves the joints' local values as they are.
      root.transform.position= new Vector3(m, 0, 0);
      root.transform.eulerAngles= new Vector3(0, 90, 0);
      plugin.AllModels[m]= root;
    }
    return plugin;
  }
  public static Transform Joint(Postur postur, int i){
    return i == 0 ? postur.transform : (Transform)typeof(Postur).GetField(JointNames[i]).GetValue(postur);
  }

  private static void Print(Plugin plugin){
    Postur postur= Object.FindObjectOfType<Postur>();
    Transform cam= plugin.MainCamera.transform;
    Camera camera= plugin.MainCamera.GetComponent<Camera>();
    System.Console.WriteLine("time {0:F3}; active model: {1}", Time.time, postur == null ? "none" : postur.name);
    System.Console.WriteLine("camera position {0} rotation {1} ortho size {2:F3} field of view {3:F3}",
                             Str(cam.position), Str(cam.rotation), camera.orthographicSize, camera.fieldOfView);
    for(int i= 0; postur != null && i < Postur.NumJoints; i++){
      Transform t= Joint(postur, i);
      System.Console.WriteLine("joint {0,2} {1,-5} local {2} {3} world {4} {5}", i, JointNames[i],
                               Str(t.localPosition), Str(t.localRotation), Str(t.position), Str(t.rotation));
    }
  }
  private static string Str(Vector3 v){
    return string.Format("({0:F3}, {1:F3}, {2:F3})", v.x, v.y, v.z);
  }
  private static string Str(Quaternion q){
    return string.Format("({0:F3}, {1:F3}, {2:F3}, {3:F3})", q.x, q.y, q.z, q.w);
  }
}

/// <summary>
/// Stand-in for the Android host activity: Plugin reaches it as UnityPlayer's currentActivity and
/// asks it each frame for commands, which it hands out a line at a time. A blank line, or the end of
/// the lines, answers "" and so ends the frame.
/// </summary>
public class HostActivity{
  private readonly string[] Lines;
  private int Next;
  public bool Done{ get{ return Next >= Lines.Length; } }
  public HostActivity(string[] lines){ Lines= lines; }
  public string OnUnityUpdate(int NumCmds){
    return Done ? "" : Lines[Next++].Trim();
  }
}
