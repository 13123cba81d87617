/*
 * Drives Plugin through its command strings in the example's scene and checks the poses and camera
 * values that result, to within 0.001 on each component. Each test first calls Start or
 * Program.NewScene, because Send reaches Plugin through the field Plg that Start sets. The
 * engine's scene is static and shared, so a test that calls Start twice (as the unknown-command
 * test does) simply replaces the scene, and tests must run one at a time. Numbers in commands are
 * thousandths: 2000 reads as 2, 90000 as 90 degrees.
 */
using UnityEngine;
using Xunit;

// The engine stand-in is static: one scene at a time.
[assembly: CollectionBehavior(DisableTestParallelization= true)]

/// <summary>
/// Each job through Plugin in the example's scene. Model m's root stands at (m,0,0) turned 90
/// degrees about y, so a local (x,y,z) is (z,y,-x) in world; Hips is 1 up, Spin 0.1 above Hips.
/// </summary>
public class JobTests{
  /// <summary>
  /// A 90 degree turn about one axis is the quaternion (axis*S, S), e.g. (0, S, 0, S) about y.
  /// </summary>
  const float S= 0.70711f;	// sin 45 degrees
  private Plugin Plg;

  /// <summary>A fresh Android scene after its first frame, with model 1 chosen when asked.</summary>
  private Postur Start(bool model){
    Plg= Program.NewScene(new HostActivity(new string[0]));
    Engine.RunFrame();
    if(model) Send("Model_SetActive#1");
    return Object.FindObjectOfType<Postur>();
  }
  private void Send(params string[] cmds){
    // Commands go straight to Iop_Command, so each one has taken effect when Send returns, with no
    // frame run in between.
    foreach(string cmd in cmds) Plg.Iop_Command(cmd);
  }
  private static void Near(float x, float y, float z, Vector3 v){
    // Compares component by component with a 0.001 tolerance, since quaternion and float
    // arithmetic rarely land exactly.
    Assert.Equal(new[]{ x, y, z }, new[]{ v.x, v.y, v.z }, (a, b) => System.Math.Abs(a-b) < 1e-3f);
  }
  private static void Near(float x, float y, float z, float w, Quaternion q){
    Assert.Equal(new[]{ x, y, z, w }, new[]{ q.x, q.y, q.z, q.w }, (a, b) => System.Math.Abs(a-b) < 1e-3f);
  }
  private static Transform Spin(Postur p){ return Program.Joint(p, Postur.iSpin); }

  [Fact]
  public void DesktopDemoShowsModel2WithTheCameraOnItsOrbit(){
    Plugin plugin= Program.NewScene(null);
    // 125 frames at Engine.Step 0.02 s give Time.time 2.5.
    for(int i= 0; i < 125; i++) Engine.RunFrame();	// 2.5 s: a quarter of the orbit
    Assert.Equal("Model2(Clone)", Object.FindObjectOfType<Postur>().name);
    Near(3, 1, 0, plugin.MainCamera.transform.position);
    Near(0, S, 0, -S, plugin.MainCamera.transform.rotation);	// 270 degrees about y
    Assert.Equal(1, plugin.MainCamera.GetComponent<Camera>().orthographicSize);
  }

  [Fact]
  public void AndroidHostFeedsOneFramePerBlankLine(){
    // The blank line closes the first frame, so frame one applies only the first two commands and
    // frame two the last; the frame loop stops once the host is Done.
    Plugin plugin= Program.NewScene(new HostActivity(new[]{ "Camera_SetOrthoSize#2000", "Camera_SetPerspectFov#30000", "", "Camera_SetOrthoSize#4000" }));
    Camera camera= plugin.MainCamera.GetComponent<Camera>();
    Engine.RunFrame();
    Assert.Equal(2, camera.orthographicSize);
    Assert.Equal(30, camera.fieldOfView);
    Engine.RunFrame();
    Assert.Equal(4, camera.orthographicSize);
  }

  [Fact]
  public void ModelSetActiveSwapsCopiesAndKeepsTheActiveOne(){
    Postur first= Start(true);
    Assert.Equal("Model1(Clone)", first.name);
    // Joint 1 is Hips; asking again for the already active model 1 must keep the same object and
    // its changed posture.
    Send("Joint_ModPositionEx#1#0#Set#0#2000#0", "Model_SetActive#1");
    Assert.Same(first, Object.FindObjectOfType<Postur>());
    Near(0, 2, 0, Program.Joint(first, Postur.iHips).localPosition);
    Send("Model_SetActive#0");
    Postur second= Object.FindObjectOfType<Postur>();
    Assert.Equal("Model0(Clone)", second.name);
    Assert.Null(GameObject.Find("Model1(Clone)"));
    // Model 0's root stands at the origin turned 90 degrees about y; Hips' offset (0,1,0) lies
    // along that axis, so it stays at world (0,1,0).
    Near(0, 0, 0, second.transform.position);
    Near(0, S, 0, S, second.transform.rotation);
    Near(0, 1, 0, Program.Joint(second, Postur.iHips).position);
  }

  [Fact]
  public void CameraCommandsTakeThousandths(){
    Start(false);
    Send("Camera_SetPosition#1500#-2000#250", "Camera_SetOrientation#90000#0#0", "Camera_SetOrthoSize#2500", "Camera_SetPerspectFov#45500");
    Near(1.5f, -2, 0.25f, Plg.MainCamera.transform.position);
    Near(S, 0, 0, S, Plg.MainCamera.transform.rotation);
    Assert.Equal(2.5f, Plg.MainCamera.GetComponent<Camera>().orthographicSize);
    Assert.Equal(45.5f, Plg.MainCamera.GetComponent<Camera>().fieldOfView);
  }

  [Fact]
  public void UnknownCommandSaysPardonAndPauses(){
    Start(false);
    System.IO.StringWriter output= new System.IO.StringWriter();
    System.IO.TextWriter console= System.Console.Out;
    System.Console.SetOut(output);
    try{
      Send("Bogus#1");
      // With no model chosen, an unknown command leaves no active Postur and the camera at the
      // origin.
      Assert.Null(Object.FindObjectOfType<Postur>());
      Near(0, 0, 0, Plg.MainCamera.transform.position);
      Postur postur= Start(true);
      Send("Bogus#1");
      // Root at (1,0,0), Hips 1 up, Spin 0.1 higher: the unknown command left the joint where it
      // was.
      Near(1, 1.1f, 0, Spin(postur).position);
    }finally{
      System.Console.SetOut(console);
    }
    // The name prefix appears only once a model is active, giving the second message.
    Assert.Contains("[Bogus] Pardon?\nDebug.Break: the editor pauses here\n", output.ToString());
    Assert.Contains("[Model1(Clone).Bogus] Pardon?\nDebug.Break: the editor pauses here\n", output.ToString());
  }

  [Fact]
  public void PostureSaveLoadAndDefault(){
    Postur postur= Start(true);
    Transform hips= Program.Joint(postur, Postur.iHips);
    Send("Joint_ModPositionEx#1#0#Set#0#2000#0", "Posture_Save", "Joint_ModPositionEx#1#0#Set#0#3000#0", "Posture_Load");
    Near(0, 2, 0, hips.localPosition);
    Send("Posture_LoadDefault");
    Near(0, 1, 0, hips.localPosition);
    // After Posture_LoadDefault, Posture_Load brings back the default y of 1, not the 2 saved
    // earlier.
    Send("Joint_ModPositionEx#1#0#Set#0#3000#0", "Posture_Load");
    Near(0, 1, 0, hips.localPosition);
  }

  [Fact]
  public void JointModPositionExInLocalAndWorldSpace(){
    Transform spin= Spin(Start(true));
    // Mode 0 works on localPosition: Set gives (0.1,0.2,0.3), Add moves x to 0.2, Mul scales per
    // axis to (0.4,0.2,0).
    Send("Joint_ModPositionEx#2#0#Set#100#200#300");
    Near(0.1f, 0.2f, 0.3f, spin.localPosition);
    Send("Joint_ModPositionEx#2#0#Add#100#0#0");
    Near(0.2f, 0.2f, 0.3f, spin.localPosition);
    Send("Joint_ModPositionEx#2#0#Mul#2000#1000#0");
    Near(0.4f, 0.2f, 0, spin.localPosition);
    Send("Joint_ModPositionEx#2#0#Bad#5#5#5");
    Near(0, 0, 0, spin.localPosition);
    // Mode 1 works in world space: world (1,2,0) minus Hips at (1,1,0) is local (0,1,0); Add 0.5
    // on world z is local x -0.5, since a local (x,y,z) is (z,y,-x) in world; Mul then scales
    // world (1,2,0.5) to (2,2,0.5).
    Send("Joint_ModPositionEx#2#1#Set#1000#2000#0");
    Near(0, 1, 0, spin.localPosition);
    Send("Joint_ModPositionEx#2#1#Add#0#0#500");
    Near(-0.5f, 1, 0, spin.localPosition);
    Send("Joint_ModPositionEx#2#1#Mul#2000#1000#1000");
    Near(2, 2, 0.5f, spin.position);
    Send("Joint_ModPositionEx#2#1#Bad#5#5#5");
    Near(0, 0, 0, spin.position);
  }

  [Fact]
  public void JointModOrientationExModes(){
    Transform spin= Spin(Start(true));
    // Angles are thousandths of degrees; in mode 1, world 180 degrees about y under the root's 90
    // degrees leaves 90 degrees local.
    Send("Joint_ModOrientationEx#2#0#Set#90000#0#0", "Posture_Save");
    Near(S, 0, 0, S, spin.localRotation);
    Send("Joint_ModOrientationEx#2#1#Set#0#180000#0");
    Near(0, S, 0, S, spin.localRotation);
    Send("Joint_ModOrientationEx#2#0#PstMod#0#0#90000");
    Near(0.5f, 0.5f, 0.5f, 0.5f, spin.localRotation);
    Send("Joint_ModOrientationEx#2#1#PstMod#0#0#0");	// the saved rotation
    Near(S, 0, 0, S, spin.localRotation);
    Send("Joint_ModOrientationEx#2#0#DefMod#0#90000#0");
    Near(0, S, 0, S, spin.localRotation);
    Send("Joint_ModOrientationEx#2#1#DefMod#0#0#0");	// the default rotation
    Near(0, 0, 0, 1, spin.localRotation);
    Send("Joint_ModOrientationEx#2#0#Mul#0#0#90000");
    Near(0, 0, S, S, spin.localRotation);
    Send("Joint_ModOrientationEx#2#1#Mul#90000#0#0");
    Near(0.5f, 0.5f, 0.5f, 0.5f, spin.localRotation);
    Send("Joint_ModOrientationEx#2#0#Bad#1#2#3");
    Near(0, 0, 0, 1, spin.localRotation);
    Send("Joint_ModOrientationEx#2#1#Bad#0#0#0");
    Near(0, 0, 0, 1, spin.rotation);
  }

  [Fact]
  public void JointModRotationExModes(){
    Transform spin= Spin(Start(true));
    // Rotation commands send quaternion components x, y, z, w directly, in thousandths.
    Send("Joint_ModRotationEx#2#0#Set#100#200#300#400");	// as sent, unnormalised
    Near(0.1f, 0.2f, 0.3f, 0.4f, spin.localRotation);
    Send("Joint_ModRotationEx#2#1#Set#0#1000#0#0", "Posture_Save");
    Near(0, S, 0, S, spin.localRotation);
    Send("Joint_ModRotationEx#2#0#PstMod#0#0#1000#0");
    Near(-S, 0, S, 0, spin.localRotation);
    Send("Joint_ModRotationEx#2#1#PstMod#1000#0#0#0");
    Near(0, 0, 1, 0, spin.rotation);
    Send("Joint_ModRotationEx#2#0#DefMod#0#0#1000#0");
    Near(0, 0, 1, 0, spin.localRotation);
    Send("Joint_ModRotationEx#2#1#DefMod#1000#0#0#0");
    Near(S, 0, S, 0, spin.rotation);
    Send("Joint_ModRotationEx#2#0#Mul#0#0#1000#0");
    Near(0, 0, 0, -1, spin.localRotation);
    Send("Joint_ModRotationEx#2#1#Mul#0#1000#0#0");
    Near(0, -S, 0, S, spin.rotation);
    Send("Joint_ModRotationEx#2#0#Bad#0#0#0#0");
    Near(0, 0, 0, 1, spin.localRotation);
    Send("Joint_ModRotationEx#2#1#Bad#0#0#0#0");
    Near(0, 0, 0, 1, spin.rotation);
  }
}
