/*
 * Runs a command loop that drives a Unity scene: it picks which model to show, moves the main
 * camera and passes pose commands on to the shown model. Each frame, Update calls OnUnityUpdate
 * with a growing index until it gets null or an empty string. Each command it gets goes to
 * Iop_Command, which splits it on '#'. Model and camera commands are handled here, and any other
 * command goes on to the Postur component of the current clone. On Android the commands come from
 * the host activity; on other platforms they come from a local test queue.
 */
using UnityEngine;

public class Plugin : MonoBehaviour{
  public const bool Logging= true;
  private const bool Verbose= false;
  /// <summary>
  /// Numbers cross the interface as integers scaled by this factor: 1.5 travels as "1500", and
  /// receivers divide by 1000.
  /// </summary>
  private const int Iop_FScale= 1000;
  // test conf
  public GameObject MainCamera;
  // Scene contents
  public GameObject[] AllModels;
  /// <summary>
  /// ModelObject holds the live clone. ModelIndex stays -1 until the first Model_SetActive, and
  /// while it is -1 Iop_Command reports unmatched commands instead of forwarding them.
  /// </summary>
  private GameObject ModelObject= null;
  private bool FirstUpdate;
  private int ModelIndex = -1;
  // Platform
  [HideInInspector]
  public bool OnAndroid;
  /// <summary>
  /// Set in Awake only when running on Android; OnUnityUpdate polls it for commands.
  /// </summary>
  private AndroidJavaObject Atv;

  //****************************************************************
  // test data
  private System.Collections.ArrayList __TestCmdList= new System.Collections.ArrayList();

  #region interoperation interface
  static readonly char[] Iop_SplitChars= new char[]{ '#' };
  /// <summary>
  /// The cast truncates toward zero: 1.2345 becomes 1234.5 and then "1234".
  /// </summary>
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
  private bool __Iop_Command(string[] CArgs){
    // 0. Cmdline
    string cmd= CArgs[0];
    // ModelID
    if(cmd == "Model_SetActive"){
      // Must be a valid index into AllModels.
      int nModel= System.Convert.ToInt32(CArgs[1]);	// 0-(n-1)
      // Asking again for the current index keeps the existing clone and its current pose.
      if(nModel != ModelIndex){
	if(ModelObject != null){
	  Destroy(ModelObject);
	  ModelObject= null;
	}
	// LazyStart deactivates the scene templates, so the clone starts inactive. SetActive(true)
	// activates it, which runs its Awake and lets Postur record its default pose.
	ModelObject= Instantiate(AllModels[nModel]);
	ModelObject.SetActive(true);
	ModelIndex = nModel;
      }
      return true;
    }
    // Camera
    if(cmd == "Camera_SetPosition"){
      Vector3 pos= new Vector3(System.Convert.ToInt32(CArgs[1])/(float)Iop_FScale,
			       System.Convert.ToInt32(CArgs[2])/(float)Iop_FScale,
			       System.Convert.ToInt32(CArgs[3])/(float)Iop_FScale);
      MainCamera.transform.position= pos;
      return true;
    }
    if(cmd == "Camera_SetOrientation"){
      // Values are Euler angles in degrees: 180000 becomes a 180° turn about the y axis.
      Vector3 rot= new Vector3(System.Convert.ToInt32(CArgs[1])/(float)Iop_FScale,
			       System.Convert.ToInt32(CArgs[2])/(float)Iop_FScale,
			       System.Convert.ToInt32(CArgs[3])/(float)Iop_FScale);
      MainCamera.transform.eulerAngles= rot;
      return true;
    }
    if(cmd == "Camera_SetOrthoSize"){
      float size= System.Convert.ToInt32(CArgs[1])/(float)Iop_FScale;
      MainCamera.GetComponent<Camera>().orthographicSize= size;
      return true;
    }
    if(cmd == "Camera_SetPerspectFov"){
      float fov= System.Convert.ToInt32(CArgs[1])/(float)Iop_FScale;
      MainCamera.GetComponent<Camera>().fieldOfView= fov;
      return true;
    }
    return false;
  }
  public void Iop_Command(string ClientArgs){
    string[] CArgs= ClientArgs.Split(Iop_SplitChars);
    string cmd= CArgs[0];
    string header= "["+cmd+"] ";
    // Model and camera commands are tried first. Otherwise the whole unsplit string goes to the
    // clone's Postur.
    if(__Iop_Command(CArgs)){}else
    if(ModelIndex >= 0){
      ModelObject.GetComponent<Postur>().Iop_Command(ClientArgs);
    }else
    {
      Debug.Log(header+"Pardon?");
      // Pauses the editor, which makes an unknown command easy to spot.
      Debug.Break();
    }
  }
  #endregion

  #region Unity
  //
  void Awake () {
    string header= "["+typeof(Plugin).Name+":Awake] ";
    Debug.Log(header+"{");
    Debug.Log(header+"Real="+Application.platform);
    OnAndroid= Application.platform == RuntimePlatform.Android;
    if(OnAndroid){
      Debug.Log(header+"new AndroidJavaClass(\"UnityPlayer\")");
      AndroidJavaClass atc= new AndroidJavaClass("com.unity3d.player.UnityPlayer");
      Debug.Log(header+"GetStatic(\"currentActivity\")");
      Atv= atc.GetStatic<AndroidJavaObject>("currentActivity");
      Debug.Log(header+"Activity="+Atv);
      Screen.fullScreen = false;
      Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
    Debug.Log(header+"}");
  }
  /// <summary>
  /// Heavy setup is left for the first Update, so any Awake/Start work elsewhere has already
  /// finished.
  /// </summary>
  void Start () {
    string header= "["+typeof(Plugin).Name+":Start] ";
    Debug.Log(header+"{");
    FirstUpdate= true;
    Debug.Log(header+"}");
  }
  void LazyStart () {
    string header= "["+typeof(Plugin).Name+":LazyStart] ";
    Debug.Log(header+"{");
    // Hides the template models, so only the clone made by Model_SetActive is visible.
    for(int i= 0; i < AllModels.Length; i++)
      if(AllModels[i].activeSelf)
	AllModels[i].SetActive(false);
    if(!OnAndroid){
      // Startup commands for non-Android runs: show model 2 (AllModels needs at least three
      // entries), save its pose, and place the camera at (0,1,3) turned 180°.
      __TestCmdList.Add("Model_SetActive#"+2);
      __TestCmdList.Add("Posture_Save");
      __TestCmdList.Add("Camera_SetPosition#"+0+"#"+1000+"#"+3000);
      __TestCmdList.Add("Camera_SetOrientation#"+0+"#"+180000+"#"+0);
      __TestCmdList.Add("Camera_SetOrthoSize#"+1000);
    }
    Debug.Log(header+"}");
  }
  void Update () {
    if(FirstUpdate){
      FirstUpdate= false;
      LazyStart();
      if(Screen.fullScreen){
	Screen.fullScreen = false;
      }
      Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
    int NumCmds= 0;
    // Calls are made with index 0, 1, 2, … and each returned command runs at once, until a call
    // returns empty.
    string cmdline= OnUnityUpdate(NumCmds);
    while( cmdline != null && cmdline.Length > 0 ){
      Iop_Command(cmdline);
      NumCmds++;
      cmdline= OnUnityUpdate(NumCmds);
    }
  }
  public string OnUnityUpdate(int NumCmds){
    // Forward update cycle to the host activity.
    if(OnAndroid){
      // The host activity answers with the command at that index, or empty once it has none left
      // this frame.
      return Atv.Call<string>("OnUnityUpdate", NumCmds);
    }
    // New test commands are added only on the first call of each frame, so this code does not feed
    // itself more work.
    if(NumCmds == 0) {
      // Test
      float angle= Mathf.Repeat(Time.time, 10)/10*360;
      float radian= angle*Mathf.Deg2Rad;
      float radius= 3;
      Vector3 camPos= new Vector3(radius*Mathf.Sin(radian), 1, radius*Mathf.Cos(radian));
      __TestCmdList.Add("Camera_SetPosition#"+(int)(camPos.x*Iop_FScale)
			+"#"+(int)(camPos.y*Iop_FScale)
			+"#"+(int)(camPos.z*Iop_FScale));
      __TestCmdList.Add("Camera_SetOrientation#"+0
			+"#"+(int)((180+angle)*Iop_FScale)
			+"#"+0);
      // The spine makes a full turn every 2.5 s: at 13.125 s the angle is 0.625/2.5·360 = 90°.
      angle= Mathf.Repeat(Time.time, 2.5f)/2.5f*360;
      __TestCmdList.Add("Posture_LoadDefault");
      // Sends "Joint_ModOrientationEx#2#1#PstMod#<angle·1000>#0#0", which gives a world-space yaw
      // on top of the saved spine pose.
      __TestCmdList.Add("Joint_ModOrientationEx#"+Postur.iSpin+"#"+1+"#PstMod#"+(int)(angle*Iop_FScale)+"#"+0+"#"+0);
    }
    int NumRemaining= __TestCmdList.Count;
    if(NumCmds < NumRemaining) return (string)__TestCmdList[NumCmds];
    // Once every queued command has been handed out, the queue is emptied and the empty string
    // ends the loop in Update.
    if(NumRemaining > 0) __TestCmdList.Clear();
    return string.Empty;
  }
  #endregion
}
