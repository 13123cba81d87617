// Stand-in for the Unity engine, which can't be had here: the objects, components and transforms
// that src/ and example/ call, and no more.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine{
  public class Object{
    public virtual string name{ get; set; }

    /// <summary>
    /// Copies the object with its children and components, keeping its transforms and active
    /// state. Public fields are copied, a reference into the original pointing at its counterpart
    /// in the copy; other fields are not.
    /// </summary>
    public static GameObject Instantiate(GameObject original){
      Dictionary<Object, Object> map= new Dictionary<Object, Object>();
      GameObject copy= Copy(original, null, map);
      copy.name= original.name+"(Clone)";
      foreach(KeyValuePair<Object, Object> pair in map){
        if(!(pair.Key is MonoBehaviour)) continue;
        foreach(FieldInfo field in pair.Key.GetType().GetFields(BindingFlags.Public|BindingFlags.Instance)){
          object value= field.GetValue(pair.Key);
          field.SetValue(pair.Value, value is Object o && map.ContainsKey(o) ? map[o] : value);
        }
      }
      Engine.WakeAll();
      return copy;
    }
    private static GameObject Copy(GameObject original, Transform parent, Dictionary<Object, Object> map){
      GameObject copy= new GameObject(original.name);
      copy.activeSelf= original.activeSelf;
      copy.transform.Parent= parent;
      copy.transform.localPosition= parent == null ? original.transform.position : original.transform.localPosition;
      copy.transform.localRotation= parent == null ? original.transform.rotation : original.transform.localRotation;
      map[original]= copy;
      map[original.transform]= copy.transform;
      foreach(Component c in original.Components.Skip(1))
        map[c]= copy.Add((Component)System.Activator.CreateInstance(c.GetType()));
      foreach(GameObject child in Engine.Objects.ToList())
        if(child.transform.parent == original.transform) Copy(child, copy.transform, map);
      return copy;
    }
    /// <summary>Takes the object and its children out of the scene.</summary>
    public static void Destroy(GameObject obj){
      Engine.Objects.RemoveAll(o => o.transform.IsUnder(obj.transform));
    }
    public static T FindObjectOfType<T>() where T : Component{
      return Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent<T>()).FirstOrDefault(c => c != null);
    }
  }

  public class GameObject : Object{
    internal readonly List<Component> Components= new List<Component>();
    public bool activeSelf{ get; internal set; }= true;
    internal bool activeInHierarchy{ get{ return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
    public Transform transform{ get{ return (Transform)Components[0]; } }

    public GameObject(string name){
      this.name= name;
      Add(new Transform());
      Engine.Objects.Add(this);
    }
    public void SetActive(bool value){
      activeSelf= value;
      Engine.WakeAll();
    }
    public T GetComponent<T>() where T : Component{
      return (T)Components.Find(c => c is T);
    }
    public T AddComponent<T>() where T : Component, new(){
      T c= (T)Add(new T());
      Engine.WakeAll();
      return c;
    }
    internal Component Add(Component c){
      c.gameObject= this;
      Components.Add(c);
      return c;
    }
    /// <summary>The active object of that name, or null.</summary>
    public static GameObject Find(string name){
      return Engine.Objects.Find(o => o.name == name && o.activeInHierarchy);
    }
  }

  public class Component : Object{
    public GameObject gameObject{ get; internal set; }
    public Transform transform{ get{ return gameObject.transform; } }
    public override string name{ get{ return gameObject.name; } set{ gameObject.name= value; } }
  }

  public class Behaviour : Component{
  }

  public class MonoBehaviour : Behaviour{
    internal bool Awoken, Started;
    /// <summary>Calls the script's Awake, Start or Update, where it has one.</summary>
    internal void Run(string method){
      GetType().GetMethod(method, BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic)
        ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
    }
  }

  /// <summary>
  /// A node of the hierarchy, with no scale: rotation = parent rotation * localRotation, position =
  /// parent position + parent rotation applied to localPosition.
  /// </summary>
  public class Transform : Component{
    internal Transform Parent;
    public Vector3 localPosition;
    public Quaternion localRotation= Quaternion.identity;

    /// <summary>Setting the parent keeps the world pose.</summary>
    public Transform parent{
      get{ return Parent; }
      set{ Vector3 p= position; Quaternion r= rotation; Parent= value; position= p; rotation= r; }
    }
    public Quaternion rotation{
      get{ return Parent == null ? localRotation : Parent.rotation*localRotation; }
      set{ localRotation= Parent == null ? value : Quaternion.Inverse(Parent.rotation)*value; }
    }
    public Vector3 position{
      get{ return Parent == null ? localPosition : Parent.position+Parent.rotation*localPosition; }
      set{ localPosition= Parent == null ? value : Quaternion.Inverse(Parent.rotation)*Vector3.From(value.N-Parent.position.N); }
    }
    public Vector3 eulerAngles{ set{ rotation= Quaternion.Euler(value); } }
    public Vector3 localEulerAngles{ set{ localRotation= Quaternion.Euler(value); } }
    internal bool IsUnder(Transform t){
      return this == t || Parent != null && Parent.IsUnder(t);
    }
  }

  public class Camera : Behaviour{
    public float orthographicSize= 5;
    public float fieldOfView= 60;
  }

  public class HideInInspector : System.Attribute{
  }
}
