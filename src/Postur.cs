/*
 * Poses an 18-joint humanoid rig from '#'-separated text commands, which Plugin passes on to it.
 * CoInit fills Joints from the inspector references and records a default pose in both world and
 * local space. It also saves a copy of that pose as the "posture" snapshot. Commands can reset to
 * the default, save or restore the snapshot, and change one joint's position or rotation. Changes
 * can be absolute, added or multiplied, or applied on top of the default or the snapshot. Numbers
 * use the same ×1000 integer encoding as Plugin.
 */
using UnityEngine;

public class Postur : MonoBehaviour{
  private const bool Logging = true;
  private const bool Verbose = false;
  // virtual human joints, #00-#17
  public const int NumJoints= 18;
  public const int NumFloats= 4;		// = max(3, 4) for pos|rot
  /// <summary>
  /// Indices into Joints and the pose arrays. iBase is this object's own transform, and the others
  /// are the inspector fields below.
  /// </summary>
  public const int iBase= 0;
  public const int iHips= 1;
  public const int iSpin= 2;
  public const int iChes= 3;
  public const int iNeck= 4;
  public const int iHead= 5;
  public const int iUarmL= 6;
  public const int iUarmR= 7;
  public const int iLarmL= 8;
  public const int iLarmR= 9;
  public const int iHandL= 10;
  public const int iHandR= 11;
  public const int iUlegL= 12;
  public const int iUlegR= 13;
  public const int iLlegL= 14;
  public const int iLlegR= 15;
  public const int iFootL= 16;
  public const int iFootR= 17;
  //
  public Transform Hips;
  public Transform Spin;
  public Transform Ches;
  public Transform Neck;
  public Transform Head;
  public Transform UarmL;
  public Transform UarmR;
  public Transform LarmL;
  public Transform LarmR;
  public Transform HandL;
  public Transform HandR;
  public Transform UlegL;
  public Transform UlegR;
  public Transform LlegL;
  public Transform LlegR;
  public Transform FootL;
  public Transform FootR;

  //
  private Transform[] Joints= new Transform[NumJoints];
  /// <summary>
  /// The Def arrays hold the pose recorded once in CoInit. The Pst arrays hold the most recent
  /// Posture_Save snapshot. Both keep world (W) and local (L) copies.
  /// </summary>
  private Quaternion[]  WRotDef= new Quaternion[NumJoints];
  private Quaternion[]  LRotDef= new Quaternion[NumJoints];
  private Vector3[]     WPosDef= new Vector3[NumJoints];
  private Vector3[]     LPosDef= new Vector3[NumJoints];
  private Quaternion[]  WRotPst= new Quaternion[NumJoints];
  private Quaternion[]  LRotPst= new Quaternion[NumJoints];
  private Vector3[]     WPosPst= new Vector3[NumJoints];
  private Vector3[]     LPosPst= new Vector3[NumJoints];

  private Plugin Plg;

  public void CoInit () {
    string header= "["+name+".CoInit] ";
    Debug.Log(header+"{");
    // Plg acts as a run-once guard, so the defaults are recorded once per instance even if CoInit
    // is called again.
    if(Plg == null){
      // Needs a scene object named "PluginDummy" that has a Plugin component.
      Plg= GameObject.Find("PluginDummy").GetComponent<Plugin>();
      Joints[iBase]= transform;
      Joints[iHips]= Hips;
      Joints[iSpin]= Spin;
      Joints[iChes]= Ches;
      Joints[iNeck]= Neck;
      Joints[iHead]= Head;
      Joints[iUarmL]= UarmL;
      Joints[iUarmR]= UarmR;
      Joints[iLarmL]= LarmL;
      Joints[iLarmR]= LarmR;
      Joints[iHandL]= HandL;
      Joints[iHandR]= HandR;
      Joints[iUlegL]= UlegL;
      Joints[iUlegR]= UlegR;
      Joints[iLlegL]= LlegL;
      Joints[iLlegR]= LlegR;
      Joints[iFootL]= FootL;
      Joints[iFootR]= FootR;
      // default values
      for(int i= 0; i < NumJoints; i++){
	// The default pose is whatever the rig shows when the instance first wakes, which is usually
	// the prefab's pose.
	WRotDef[i]= Joints[i].rotation;
	WPosDef[i]= Joints[i].position;
	LRotDef[i]= Joints[i].localRotation;
	LPosDef[i]= Joints[i].localPosition;
      }
      // save default as posture
      Posture_Save(null);
    }
    Debug.Log(header+"}");
  }

  #region MonoBehaviour
  void Awake () {
    string header= "["+name+".Awake] ";
    Debug.Log(header+"{");
    CoInit();
    Debug.Log(header+"}");
  }
  void Start () {
    string header= "["+name+".Start] ";
    Debug.Log(header+"{");
    Debug.Log(header+"}");
  }
  #endregion


  #region interoperation interface
  private static string Iop_FloatsToStr(float x){ 
    return string.Format("{0}", (int)(x*Iop_FScale));
  }
  private static string Iop_FloatsToStr(float x, float y){ 
    return string.Format("{0}#{1}", (int)(x*Iop_FScale), (int)(y*Iop_FScale));
  }
  private static string Iop_FloatsToStr(float x, float y, float z){ 
    return string.Format("{0}#{1}#{2}", (int)(x*Iop_FScale), (int)(y*Iop_FScale), (int)(z*Iop_FScale));
  }
  private static string Iop_FloatsToStr(float x, float y, float z, float w){ 
    return string.Format("{0}#{1}#{2}#{3}", (int)(x*Iop_FScale), (int)(y*Iop_FScale), (int)(z*Iop_FScale), (int)(w*Iop_FScale));
  }
  static readonly char[] Iop_SplitChars= new char[]{ '#' };
  private const int Iop_FScale= 1000;
  /// <summary>
  /// Returns false for any name that is not listed, so Iop_Command can report it.
  /// </summary>
  private bool __Iop_Command(string[] CArgs){
    // 0. Cmdline
    string cmd= CArgs[0];
    switch(cmd){
    case "Posture_LoadDefault": Posture_LoadDefault(CArgs); return true;
    case "Posture_Save": Posture_Save(CArgs); return true;
    case "Posture_Load": Posture_Load(CArgs); return true;
    case "Joint_ModPositionEx": Joint_ModPositionEx(CArgs); return true;
    case "Joint_ModOrientationEx": Joint_ModOrientationEx(CArgs); return true;
    case "Joint_ModRotationEx": Joint_ModRotationEx(CArgs); return true;
    }
    return false;
  }
  public void Iop_Command(string ClientArgs){
    string[] CArgs= ClientArgs.Split(Iop_SplitChars);
    string cmd= CArgs[0];
    string header= "["+name+"."+cmd+"] ";
    if(__Iop_Command(CArgs)){}else
    {
      Debug.Log(header+"Pardon?");
      // Pauses the editor on an unknown command.
      Debug.Break();
    }
  }

  /// <summary>
  /// Restores only the local values. World values follow from the hierarchy, and the snapshot is
  /// then reset to match the default.
  /// </summary>
  private void Posture_LoadDefault(string[] CArgs){
    for(int idj= 0; idj < NumJoints; idj++){
      Joints[idj].localPosition= LPosDef[idj];
      Joints[idj].localRotation= LRotDef[idj];
    }
    Posture_Save(null);
  }
  /// <summary>
  /// The arguments are ignored. Every joint's current world and local pose is copied into the Pst
  /// arrays.
  /// </summary>
  private void Posture_Save(string[] CArgs){
    for(int idj= 0; idj < NumJoints; idj++){
      WRotPst[idj]= Joints[idj].rotation;
      WPosPst[idj]= Joints[idj].position;
      LRotPst[idj]= Joints[idj].localRotation;
      LPosPst[idj]= Joints[idj].localPosition;
    }
  }
  /// <summary>
  /// Restores local values only, so the saved world copies are not needed here.
  /// </summary>
  private void Posture_Load(string[] CArgs){
    for(int idj= 0; idj < NumJoints; idj++){
      Joints[idj].localPosition= LPosPst[idj];
      Joints[idj].localRotation= LRotPst[idj];
    }
  }
  /// <summary>
  /// Expects "Joint_ModPositionEx#joint#world#op#x#y#z", where world is nonzero for world space and
  /// x,y,z are ×1000.
  /// </summary>
  private void Joint_ModPositionEx(string[] CArgs){
    int IdJt= System.Convert.ToInt32(CArgs[1]);
    bool bWorld= System.Convert.ToInt32(CArgs[2]) != 0;
    string Pos0= CArgs[3];
    Vector3 Pos1= new Vector3(System.Convert.ToInt32(CArgs[4])/(float)Iop_FScale,
			      System.Convert.ToInt32(CArgs[5])/(float)Iop_FScale,
			      System.Convert.ToInt32(CArgs[6])/(float)Iop_FScale);
    //
    Vector3 PosOld= (bWorld ? Joints[IdJt].position : Joints[IdJt].localPosition);
    Vector3 PosNew;
    switch(Pos0){
    case "Set": PosNew= Pos1; break;
    case "Add": PosNew= PosOld+Pos1; break;
    // Multiplies component by component: an old value of (2,1,4) with "Mul" and 500#1000#0 gives
    // (1,1,0).
    case "Mul": PosNew= new Vector3(PosOld.x*Pos1.x, PosOld.y*Pos1.y, PosOld.z*Pos1.z); break;
    // Any operation name other than Set, Add or Mul moves the joint to the origin of the chosen
    // space.
    default: PosNew= Vector3.zero; break;
    }
    if(bWorld) Joints[IdJt].position= PosNew; else Joints[IdJt].localPosition= PosNew;
  }
  /// <summary>
  /// Uses the same layout as Joint_ModPositionEx, with x,y,z as Euler degrees ×1000.
  /// </summary>
  private void Joint_ModOrientationEx(string[] CArgs){
    int IdJt= System.Convert.ToInt32(CArgs[1]);
    bool bWorld= System.Convert.ToInt32(CArgs[2]) != 0;
    string Rot0= CArgs[3];
    Vector3 Rot1= new Vector3(System.Convert.ToInt32(CArgs[4])/(float)Iop_FScale,
			      System.Convert.ToInt32(CArgs[5])/(float)Iop_FScale,
			      System.Convert.ToInt32(CArgs[6])/(float)Iop_FScale);
    switch(Rot0){
    case "Set":
      if(bWorld)
	Joints[IdJt].eulerAngles= Rot1;
      else
	Joints[IdJt].localEulerAngles= Rot1;
      break;
    // Gives Euler(Rot1)·saved rotation: the snapshot is applied first and the offset then turns it
    // in the outer frame. For example, 0#90000#0 turns the saved pose 90° about the world (or
    // parent) y axis.
    case "PstMod":
      if(bWorld){
	Joints[IdJt].eulerAngles= Rot1;
	Joints[IdJt].rotation *= WRotPst[IdJt];
      }
      else{
	Joints[IdJt].localEulerAngles= Rot1;
	Joints[IdJt].localRotation *= LRotPst[IdJt];
      }
      break;
    // Works like PstMod but starts from the default pose recorded in CoInit, so repeated commands
    // do not add up.
    case "DefMod":
      if(bWorld){
	Joints[IdJt].eulerAngles= Rot1;
	Joints[IdJt].rotation *= WRotDef[IdJt];
      }
      else{
	Joints[IdJt].localEulerAngles= Rot1;
	Joints[IdJt].localRotation *= LRotDef[IdJt];
      }
      break;
    // Multiplies on the right, so the rotation is applied in the joint's own axes and adds to the
    // current pose.
    case "Mul":
      if(bWorld)
	Joints[IdJt].rotation *= Quaternion.Euler(Rot1);
      else
	Joints[IdJt].localRotation *= Quaternion.Euler(Rot1);
      break;
    default:
      if(bWorld)
	Joints[IdJt].rotation= Quaternion.identity;
      else
	Joints[IdJt].localRotation= Quaternion.identity;
      break;
    }
  }
  /// <summary>
  /// Takes a quaternion as four ×1000 components x,y,z,w: identity is "0#0#0#1000". The operations
  /// are the same as in Joint_ModOrientationEx.
  /// </summary>
  private void Joint_ModRotationEx(string[] CArgs){
    int IdJt= System.Convert.ToInt32(CArgs[1]);
    bool bWorld= System.Convert.ToInt32(CArgs[2]) != 0;
    string Rot0= CArgs[3];
    Quaternion Rot1= new Quaternion(System.Convert.ToInt32(CArgs[4])/(float)Iop_FScale,
				    System.Convert.ToInt32(CArgs[5])/(float)Iop_FScale,
				    System.Convert.ToInt32(CArgs[6])/(float)Iop_FScale,
				    System.Convert.ToInt32(CArgs[7])/(float)Iop_FScale);
    switch(Rot0){
    case "Set":
      if(bWorld)
	Joints[IdJt].rotation= Rot1;
      else
	Joints[IdJt].localRotation= Rot1;
      break;
    case "PstMod":
      if(bWorld){
	Joints[IdJt].rotation= Rot1;
	Joints[IdJt].rotation *= WRotPst[IdJt];
      }
      else{
	Joints[IdJt].localRotation= Rot1;
	Joints[IdJt].localRotation *= LRotPst[IdJt];
      }
      break;
    case "DefMod":
      if(bWorld){
	Joints[IdJt].rotation= Rot1;
	Joints[IdJt].rotation *= WRotDef[IdJt];
      }
      else{
	Joints[IdJt].localRotation= Rot1;
	Joints[IdJt].localRotation *= LRotDef[IdJt];
      }
      break;
    case "Mul":
      if(bWorld)
	Joints[IdJt].rotation *= Rot1;
      else
	Joints[IdJt].localRotation *= Rot1;
      break;
    default:
      if(bWorld)
	Joints[IdJt].rotation= Quaternion.identity;
      else
	Joints[IdJt].localRotation= Quaternion.identity;
      break;
    }
  }
  #endregion

  // Update is called once per frame
  void Update() {
  }
}
