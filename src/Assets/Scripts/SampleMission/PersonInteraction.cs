/*
 * Lets a walking person pick aircraft objects by looking at them. Each InteractiveItem derives a
 * category and an area flag from its type, parses its Params into a title and integers, and is
 * hit-tested as a ray against spheres in its Container's local space. On main-camera move events,
 * at most every 0.2 s, the base class casts the camera's forward ray. It keeps selectedItem while
 * it is still hit, or else picks the nearest hit item whose area flag is in areaType. Subclasses
 * supply Update, person and area detection, and use the protected helpers to decide when to offer
 * the game panel a new interaction.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// This script handles receiving input actions when user walks around the aircraft and onboard it.
/// </summary>

public abstract class PersonInteraction: ExplicitInitBehaviour
{
  /// <summary>
  /// Bit flags, so the mask passed to CheckRay can combine values: Border|Inside (6) matches items
  /// whose AreaType is either one. InCockpit and OutOfCockpit reuse the values of Cockpit and
  /// Border.
  /// </summary>
  public enum TypeArea: byte
  {
    Undefined=   0,
    Outside=     1,
    Border= 2,
    Inside= 4,
    Cockpit=     8,
    CargoBay=   16,
    InCockpit= Cockpit, OutOfCockpit= Border
  }
  /// <summary>
  /// InteractiveItem.Init groups members by numeric range (&lt;=JumpSeat, &lt;EmergencyDoor,
  /// &lt;=PassengerSeat), so a new member's value decides its category and area.
  /// </summary>
  public enum TypeItem
  {
    // inside:
    CaptainSeat   =   1,
    CopilotSeat   =   2,
    JumpSeat      =   3,
    FlightPanel   =   6,
    Door          =  10,
    ParaDoor      =  11,
    EmergencyDoor =  12,
    CockpitDoor   =  13,
    InnerDoor     =  14,
    PassengerSeat =  20,
    CargoRamp     =  25,
    // outside:
    Wings      =  28,
    Flaps      =  30,
    Spoilers   =  31,
    Ailerons   =  32,
    Elevator   =  33,
    Rudder     =  34,
    Engine     =  40,
    BladesAng=  42,
    BladesLen=  43,
    Gear       =  45,
    Strobes    =  50,
    RefuelingProbe= 55,
    // special view:
    Vehicle    = 150,
    Cargo      = 180
  }

  public enum CategoryItem
  {
    Seat,
    Door,
    Flaps,
    Engine,
    Other
  }

  /// <summary>
  /// Item data set in the Inspector. Init must run once before CheckRay, because it turns each
  /// sphere's w from a radius into a squared radius.
  /// </summary>
  [Serializable]
  public sealed class InteractiveItem
  {
    public string Params;
    public TypeItem ItemType;
    [HideInInspector]
    public CategoryItem ItemCateg;
    [HideInInspector]
    public TypeArea AreaType;
    public Transform Container;
    public Vector4[] Spheres;
    [HideInInspector]
    public int[] Values;
    [HideInInspector]
    public int UniqueId;

    // must have values match index in TypeItem coding, and be the most appropriate for each item
    public bool IsPilotingSeat
    {
      get {
        return ItemType==TypeItem.CaptainSeat || ItemType==TypeItem.CopilotSeat;
      }
    }

    /// <summary>
    /// Classifies by value range. ParaDoor (11) takes the &lt;EmergencyDoor branch and becomes a
    /// Border door. CockpitDoor (13) reaches the &lt;=PassengerSeat branch and becomes an Inside
    /// door. Every type above CargoRamp, Vehicle and Cargo included, becomes Outside.
    /// </summary>
    public void Init()
    {
      if (ItemType<=TypeItem.JumpSeat) {
        ItemCateg= CategoryItem.Seat;
        AreaType= TypeArea.Cockpit;
      } else if (ItemType==TypeItem.FlightPanel) {
        ItemCateg= CategoryItem.Other;
        AreaType= TypeArea.Cockpit;
      } else if (ItemType<TypeItem.EmergencyDoor) {
        ItemCateg= CategoryItem.Door;
        AreaType= TypeArea.Border;
      } else if (ItemType<=TypeItem.PassengerSeat) {
        ItemCateg= ItemType<=TypeItem.InnerDoor ? CategoryItem.Door : CategoryItem.Seat;
        AreaType= TypeArea.Inside;
      } else if (ItemType==TypeItem.CargoRamp) {
        ItemCateg= CategoryItem.Door;
        AreaType= TypeArea.Border;
      } else {
        if (ItemType==TypeItem.Flaps) {
          ItemCateg= CategoryItem.Flaps;
        } else if (ItemType==TypeItem.Engine) {
          ItemCateg= CategoryItem.Engine;
        } else {
          ItemCateg= CategoryItem.Other;
        }
        AreaType= TypeArea.Outside;
      }

      ///////////////////////////////////////////////////////
      // parse params as 'title:value_1:value_2...:value_N'
      string[] pieces= Params.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
      // Params needs at least one non-empty piece for the title. Pieces {"Side_Door","2","5"} give
      // the title "Side Door" and Values {2, 5}, each read through Useful.TryParseInt.
      Params= pieces[0].Replace('_', ' ');
      int numPieces= pieces.Length-1;
      Values= new int[numPieces];
      for (int p=0; p<numPieces; p++) {
        Values[p]= Useful.TryParseInt(pieces[p+1]);
      }
      // Squaring w lets CheckRay compare squared distances without a square root. A second Init
      // call would square it again.
      for (int g=0; g<Spheres.Length; g++) {
        Vector4 sphere= Spheres[g];
        sphere.w*= sphere.w;
        Spheres[g]= sphere;
      }

      // The counter is static, so ids stay distinct across the items of every PersonInteraction
      // instance.
      UniqueId= NextUniqueId++;
      ///////////////////////////////////////////////////////
    }

    /// <summary>
    /// Returns the distance along the ray to the closest point of the first sphere in array order
    /// that the ray passes through within maxDist, not the nearest sphere. It returns -1 when
    /// nothing is hit or the item's AreaType is not in the areaType mask. dir should be unit
    /// length, since dist is a projection onto it.
    /// </summary>
    public float CheckRay(Vector3 pos, Vector3 dir, TypeArea areaType, float maxDist)
    {
      if ((areaType & AreaType)==0) {
        return -1f;
      }
      // Sphere centres are stored in Container space, so the ray is moved there and the spheres
      // follow the container as it moves.
      pos= Container.InverseTransformPoint(pos);
      dir= Container.InverseTransformDirection(dir);
      for (int s=0; s<Spheres.Length; s++) {
        Vector4 sphere= Spheres[s];
        Vector3 cen= new Vector3(sphere.x, sphere.y, sphere.z);
        // Take a centre at (0,0,5) with radius 1 (w=1 after Init), and a ray from the origin along
        // +z. dist is 5, pInt is (0,0,5) and its squared offset 0 < 1, so 5 is returned.
        float dist= Vector3.Dot(cen-pos, dir);
        if (dist<0 || dist>maxDist) {
          continue;
        }
        Vector3 pInt= pos+ dir*dist;
        if (Vector3.SqrMagnitude(pInt-cen)<sphere.w) {
          return dist;
        }
      }
      return -1f;
    }
  }

  /// <summary>
  /// Oriented box test: CenterTrans gives the centre and rotation, Extents the half-sizes. Points
  /// on a face count as inside.
  /// </summary>
  [Serializable]
  public sealed class Area
  {
    /// Use game object transform to provide coordinates box center and orientation.
    public Transform CenterTrans;
    /// Define the extents of the box area with respect to CenterTrans.
    public Vector3 Extents;

    public bool CheckInside(Vector3 worldPos)
    {
      // With no CenterTrans assigned, no point is ever inside.
      if (CenterTrans==null) {
        return false;
      }
      Vector3 localPos= CenterTrans.InverseTransformPoint(worldPos);
      if (localPos.x<-Extents.x || localPos.x>Extents.x
        || localPos.y<-Extents.y || localPos.y>Extents.y
        || localPos.z<-Extents.z || localPos.z>Extents.z) {
        return false;
      }
      return true;
    }
  }

  /// <summary>
  /// Upper bound in world units for both the proxy-collider raycast and item picking.
  /// </summary>
  protected const float MaxDistIntersect= 100f;
  // I/O MEMBERS ///////////////////
  /// Describes an item that Person can interact with.
  public InteractiveItem[] Items;

  /// Default button clicked when showing the first interaction item.
  [HideInInspector]
  public List<ButtonGeneric> Buttons;
  /// Default value sliders.
  [HideInInspector]
  public UISlider Slider;

  [HideInInspector]
  public GameObject Lines;
  /////////////////////////////////////
  protected PersonUserInput person;
  protected FollowCams cams;
  protected PanelGame gamePanel;
  static protected int NextUniqueId= 1;
  protected TypeArea areaType;
  protected InteractiveItem selectedItem= null;
  protected InteractiveItem prevSelectedItem= null;
  protected float distSelectedItem= 0f;
  protected Useful.EventReceivers evReceiverCamMove;
  /// <summary>
  /// Seconds left until the next pick, counted down by frame time in OnMainCamMoved.
  /// </summary>
  protected float dtPile;
  ////////////////////////////////////

  // returns 'title' portion of 'params' string
  public string SelectedItemTitle
  {
    get {
      return selectedItem!=null ? selectedItem.Params : string.Empty;
    }
  }

  public int SelectedItemUniqueId
  {
    get {
      return selectedItem!=null ? selectedItem.UniqueId : -1;
    }
  }

  public float DistSelectedItem
  {
    get {
      return distSelectedItem;
    }
  }

  public bool FreezeInteraction
  {
    set {
      // true sets the countdown to float.MaxValue, which effectively stops picking. false sets 0,
      // so the next camera move picks at once.
      dtPile= value ? float.MaxValue : 0;
    }
  }

  // METHODS ///////////////////////////////////

  public override void ExplicitInit()
  {
    // Guard so items are not re-initialised, which would square sphere radii twice and take new
    // ids.
    if (initialized) {
      return;
    }

    cams= Useful.UseFollowCams;
    gamePanel= Useful.UseGamePanel;

    foreach (InteractiveItem ci in Items) {
      ci.Init();
    }

    initialized= true;
  }

  protected virtual void Start()
  {
    ExplicitInit();
    // The returned handle is kept so OnDestroy can unregister the same receiver.
    evReceiverCamMove= cams.AddEventReceiver(FollowCams.Event.MainCamMoved, this.gameObject, "OnMainCamMoved");
  }

  protected virtual void OnDestroy()
  {
    cams.RemoveEventReceiver(FollowCams.Event.MainCamMoved, evReceiverCamMove);
  }

  protected abstract void Update();

  // triggered by FollowCams
  protected void OnMainCamMoved(Camera mainCamera)
  {
    // No picking while areaType is Undefined or while the person is in a special view.
    if (areaType==TypeArea.Undefined || person.InSpecialView) {
      return;
    }

    Vector3 camPos= cams.transform.position;
    Vector3 camDir= cams.transform.forward;

    // Runs before picking so the area mask matches the camera's current position.
    DetectArea(camPos);

    dtPile-= Time.deltaTime;
    if (dtPile<=0f) {
      float maxWorldDist;
      RaycastHit rayHit;
      // Items further than 2 m past the first proxy-collider surface are ignored. A wall hit at 3
      // m limits picking to 5 m.
      if (Physics.Raycast(camPos, camDir, out rayHit, MaxDistIntersect, 1 <<Useful.ProxyCollidersLayer)) {
        maxWorldDist= rayHit.distance+ 2f;
      } else {
        maxWorldDist= MaxDistIntersect;
      }

      bool doLoop= true;
      // The current selection is sticky: while its own ray test still hits, no other item is
      // tested, even a nearer one.
      if (selectedItem!=null) {
        distSelectedItem= selectedItem.CheckRay(camPos, camDir, areaType, maxWorldDist);
        if (distSelectedItem<0f) {
          selectedItem= null;
        } else {
          doLoop= false;
        }
      }

      if (doLoop) {
        // Only a strictly nearer hit replaces the best, so on a tie the earlier item in Items
        // wins. If nothing is hit, selectedItem stays null and distSelectedItem stays
        // float.MaxValue.
        distSelectedItem= float.MaxValue;
        foreach (InteractiveItem ci in Items) {
          float dist= ci.CheckRay(camPos, camDir, areaType, maxWorldDist);
          if (dist<0f || dist>=distSelectedItem) {
            continue;
          }
          selectedItem= ci;
          distSelectedItem= dist;
        }
      }

      dtPile= 0.2f;
    }
  }

  // checks whether person is within any of the areas
  protected virtual void DetectArea(Vector3 camPos, bool reset=false)
  {
    // Base default: everything counts as Outside. Subclasses override this to test their Area
    // boxes.
    areaType= TypeArea.Outside;
  }
  
  /// <summary>
  /// True when the selection changed since prevSelectedItem, which subclasses maintain. For the
  /// same non-null item, false if the panel already shows it. Otherwise true when the panel shows
  /// nothing (negative distance) or this item is nearer than the one shown.
  /// </summary>
  protected bool CanTrySetNewInteraction()
  {
    if (selectedItem!=prevSelectedItem) {
      return true;
    } else if (selectedItem==null) {
      return false;
    }
    float currDist;
    int crtId= gamePanel.GetCrtInteractionItemId(out currDist);
    if (crtId==selectedItem.UniqueId) {
      return false;
    }

    return currDist<0f || distSelectedItem<currDist;
  }

  protected bool ValidateSelectedItem(CategoryItem categ, int valIdx=-1)
  {
    // With the default valIdx of -1 the index check always passes, so only the category matters.
    // With valIdx=k, Values must have an entry at index k.
    return selectedItem!=null && selectedItem.ItemCateg==categ && valIdx<selectedItem.Values.Length;
  }

  protected bool ValidateSelectedItemByType(TypeItem itemType)
  {
    return selectedItem!=null && selectedItem.ItemType==itemType;
  }
}
