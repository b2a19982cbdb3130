/*
 * Builds the sample scene in the constructor. It resets FrameLoop, then creates scene-settings and
 * player roots, three revolver-type objects, a loose cylinder, a watch, a ball, two surfaces, two
 * linked hands and a quick-belt slot. Each component's references are wired by assigning fields
 * directly, and private serialized fields are set through SetSerialized. Every builder returns a
 * root object whose parts are created under it with Make. The roots are collected and passed to
 * FrameLoop.Awaken only after all of them exist, so references between roots, such as the hands'
 * OtherHand, are already set. The names given here are the ones the typed commands later look up
 * with Find.
 */
using System.Collections.Generic;
using System.Reflection;
using FistVR;
using MeltaLia;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game's part: builds the sample scene with the real classes of src/, sets their fields as
/// the engine's loader would, and brings it alive.
/// </summary>
public partial class Scene
{
    /// <summary>
    /// The single quick-belt slot that the 'belt on' command assigns; it is set once in the
    /// constructor.
    /// </summary>
    private readonly FVRQuickBeltSlot m_belt;

    public Scene()
    {
        FrameLoop.Reset();
        List<GameObject> roots = new List<GameObject>();

        GameObject gm = Make("GM", null, Vector3.zero);
        gm.AddComponent<GM>();
        // These static GM fields are assigned before any root is awakened.
        GM.CurrentSceneSettings = gm.AddComponent<FVRSceneSettings>();
        roots.Add(gm);
        GameObject player = Make("player", null, Vector3.zero);
        GM.CurrentPlayerBody = player.AddComponent<FVRPlayerBody>();
        // The player root is at the origin, so the head is 1.7 m up in world space as well.
        GM.CurrentPlayerBody.Head = Make("Head", player.transform, new Vector3(0f, 1.7f, 0f)).transform;
        roots.Add(player);

        roots.Add(BuildRevolver());
        roots.Add(BuildCylinder());
        roots.Add(BuildSpare());
        roots.Add(BuildLaredo());
        roots.Add(BuildWatch());
        roots.Add(BuildBall());

        // The wall and floor differ only in position and sound type. 'hit' without a collider word
        // uses the wall.
        roots.Add(Surface("wall", new Vector3(0f, 1f, 3f), MatSoundType.Concrete));
        roots.Add(Surface("floor", Vector3.zero, MatSoundType.Metal));

        FVRViveHand left = BuildHand("left", new Vector3(-0.2f, 1f, 0.2f));
        FVRViveHand right = BuildHand("right", new Vector3(0.2f, 1f, 0.2f));
        // Each hand names the other, and FVRFireArm.IsTwoHandStabilized reads OtherHand to find
        // the free hand.
        left.OtherHand = right;
        right.OtherHand = left;
        roots.Add(left.gameObject);
        roots.Add(right.gameObject);

        GameObject belt = Make("belt", null, new Vector3(0.3f, 0.9f, 0f));
        m_belt = belt.AddComponent<FVRQuickBeltSlot>();
        roots.Add(belt);

        // Awakening only starts after every root and cross-reference exists.
        foreach (GameObject root in roots)
        {
            FrameLoop.Awaken(root);
        }
    }

    private static GameObject Make(string name, Transform parent, Vector3 localPosition)
    {
        GameObject go = new GameObject(name);
        // The parent is set before localPosition, so the position is relative to the parent; with
        // a null parent it is a world position.
        go.transform.parent = parent;
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>
    /// A static collider (no Rigidbody) whose material sounds as the given type.
    /// </summary>
    private static GameObject Surface(string name, Vector3 position, MatSoundType soundType)
    {
        GameObject go = Make(name, null, position);
        go.AddComponent<Collider>();
        go.AddComponent<PMat>().MatDef = new MatDef { SoundType = soundType };
        return go;
    }

    private static Collider AddCollider(GameObject go, bool isTrigger)
    {
        Collider c = go.AddComponent<Collider>();
        c.isTrigger = isTrigger;
        return c;
    }

    private static T Asset<T>(string name) where T : Object, new()
    {
        // The constraint limits T to UnityEngine.Object types with a parameterless constructor.
        // The object is only given a name.
        T asset = new T();
        asset.name = name;
        return asset;
    }

    /// <summary>
    /// Every chamber starts full and unspent, with its Spent child hidden and its Unspent child
    /// shown. The chambers sit at the parent's origin, e.g. revolver/ProxyCylinder/Chamber0.
    /// </summary>
    private static FVRFireArmChamber[] Chambers(Transform parent, int count)
    {
        FVRFireArmChamber[] chambers = new FVRFireArmChamber[count];
        for (int i = 0; i < count; i++)
        {
            chambers[i] = Make("Chamber" + i, parent, Vector3.zero).AddComponent<FVRFireArmChamber>();
            chambers[i].IsFull = true;
            chambers[i].ShowOnSpent = Make("Spent", chambers[i].transform, Vector3.zero);
            chambers[i].ShowOnUnspent = Make("Unspent", chambers[i].transform, Vector3.zero);
            chambers[i].ShowOnSpent.SetActive(false);
        }
        return chambers;
    }

    private GameObject BuildRevolver()
    {
        GameObject go = Make("revolver", null, new Vector3(0.2f, 1f, 0.4f));
        go.AddComponent<Rigidbody>();
        AddCollider(go, false);
        ColtPatersonRevolver rev = go.AddComponent<ColtPatersonRevolver>();
        // Five chambers are built below to match NumChambers, and RevolvingShotgun.CurChamber
        // wraps by NumChambers.
        rev.NumChambers = 5;
        // The revolver starts with its cylinder in.
        rev.CylinderLoaded = true;
        rev.SpinAudioEvent = new AudioEvent { Name = "revolver spin" };
        rev.Trigger = Make("Trigger", go.transform, new Vector3(0f, -0.03f, 0f)).transform;
        rev.Hammer = Make("Hammer", go.transform, new Vector3(0f, 0.03f, -0.04f)).transform;
        rev.HammerFanDir = Make("HammerFanDir", go.transform, new Vector3(0f, 0.05f, -0.05f)).transform;
        rev.PoseSpinHolder = Make("PoseSpinHolder", go.transform, Vector3.zero).transform;
        rev.ProxyCylinder = Make("ProxyCylinder", go.transform, new Vector3(0f, 0f, 0.02f)).transform;
        rev.Chambers = Chambers(rev.ProxyCylinder, 5);
        rev.MuzzlePos = Make("MuzzlePos", go.transform, new Vector3(0f, 0f, 0.06f)).transform;
        rev.PSystem_CapSparks = Make("CapSparks", go.transform, new Vector3(0f, 0.02f, -0.02f)).AddComponent<ParticleSystem>();

        GameObject well = Make("ReloadWell", go.transform, new Vector3(0f, 0f, 0.02f));
        // A Speedloader's trigger check looks for this tag on an enabled, active trigger collider,
        // then loads the RevolvingShotgun found in the well's parents.
        well.tag = "FVRFireArmReloadTriggerWell";
        AddCollider(well, true);
        rev.CylinderEjectTrigger = Make("EjectTrigger", go.transform, new Vector3(0.02f, 0f, 0.02f));
        AddCollider(rev.CylinderEjectTrigger, true);

        GameObject socket = Make("Socket", go.transform, new Vector3(0f, 0.01f, 0.05f));
        AddCollider(socket, true);
        socket.AddComponent<ColtPatersonBarrelSocket>().DockSound = new AudioEvent { Name = "socket dock" };

        ColtPatersonReleaseLatch latch = Make("Latch", go.transform, new Vector3(0f, 0.01f, 0.04f)).AddComponent<ColtPatersonReleaseLatch>();
        AddCollider(latch.gameObject, true);
        latch.LatchOpenAudio = new AudioEvent { Name = "latch open" };
        latch.LatchCloseAudio = new AudioEvent { Name = "latch close" };

        rev.BarrelMountPoint = Make("BarrelMount", go.transform, new Vector3(0f, 0.01f, 0.05f)).transform;
        // The returned barrel is not kept; it is reached later through the hierarchy, as
        // revolver/barrel.
        BuildBarrel("barrel", rev.BarrelMountPoint);
        return go;
    }

    private static ColtPatersonBarrel BuildBarrel(string name, Transform parent)
    {
        // Used for both the docked barrel and the spare's prefab; the prefab passes a null parent
        // and so becomes a root of its own.
        GameObject go = Make(name, parent, Vector3.zero);
        go.AddComponent<Rigidbody>();
        AddCollider(go, false);
        ColtPatersonBarrel barrel = go.AddComponent<ColtPatersonBarrel>();
        barrel.MuzzlePoint = Make("MuzzlePoint", go.transform, new Vector3(0f, 0f, 0.2f)).transform;
        barrel.DockSound = new AudioEvent { Name = "barrel dock" };
        barrel.DetachSound = new AudioEvent { Name = "barrel detach" };

        FVRFireArmAttachmentMount mount = Make("MuzzleMount", go.transform, new Vector3(0f, 0f, 0.2f)).AddComponent<FVRFireArmAttachmentMount>();
        AddCollider(mount.gameObject, true);
        mount.Type = FVRFireArmAttachementMountType.Muzzle;
        GameObject suppressorObject = Make("suppressor", mount.transform, new Vector3(0f, 0f, 0.05f));
        AddCollider(suppressorObject, false);
        Suppressor suppressor = suppressorObject.AddComponent<Suppressor>();
        suppressor.AttachmentInterface = Make("SuppressorInterface", suppressorObject.transform, Vector3.zero).AddComponent<FVRFireArmAttachmentInterface>();
        AddCollider(suppressor.AttachmentInterface.gameObject, true);
        // The suppressor is parented under the mount and listed in AttachmentsList. Nothing here
        // calls RegisterSuppressor.
        mount.AttachmentsList.Add(suppressor);
        return barrel;
    }

    private static GameObject BuildCylinder()
    {
        // A loose cylinder of five loaded, unspent chambers. Speedloader only loads into a gun
        // whose cylinder is out, so the revolver's cylinder has to be ejected first.
        GameObject go = Make("cylinder", null, new Vector3(0.4f, 1f, 0.3f));
        go.AddComponent<Rigidbody>();
        AddCollider(go, false);
        Speedloader loader = go.AddComponent<Speedloader>();
        for (int i = 0; i < 5; i++)
        {
            SpeedloaderChamber chamber = Make("Chamber" + i, go.transform, Vector3.zero).AddComponent<SpeedloaderChamber>();
            chamber.IsLoaded = true;
            chamber.ShowOnSpent = Make("Spent", chamber.transform, Vector3.zero);
            chamber.ShowOnUnspent = Make("Unspent", chamber.transform, Vector3.zero);
            chamber.ShowOnSpent.SetActive(false);
            loader.Chambers.Add(chamber);
        }
        return go;
    }

    private static GameObject BuildSpare()
    {
        // The spare has a Rigidbody but no Collider, and it stands 1 m to the side of the origin.
        GameObject go = Make("spare", null, new Vector3(1f, 1f, 0.4f));
        go.AddComponent<Rigidbody>();
        ColtPatersonRevolver spare = go.AddComponent<ColtPatersonRevolver>();
        spare.NumChambers = 5;
        // The prefab is built like the docked barrel but never comes alive.
        spare.BarrelAssemblyPrefab = BuildBarrel("BarrelPrefab", null).gameObject;
        return go;
    }

    private static GameObject BuildLaredo()
    {
        // The laredo gets no Rigidbody or Collider.
        GameObject go = Make("laredo", null, new Vector3(-0.4f, 1f, 0.4f));
        Revolver revolver = go.AddComponent<Revolver>();
        revolver.RoundType = FireArmRoundType.a45_Colt;
        // Six chambers, one more than the other revolvers.
        revolver.Chambers = Chambers(go.transform, 6);

        LaredoRevolverUI ui = go.AddComponent<LaredoRevolverUI>();
        ui.UItext = Make("AmmoText", go.transform, Vector3.zero).AddComponent<Text>();
        ui.MaxAmmoText = Make("MaxAmmoText", go.transform, Vector3.zero).AddComponent<Text>();
        ui.ammoTypeText = Make("AmmoTypeText", go.transform, Vector3.zero).AddComponent<Text>();
        ui.fireModeText = Make("FireModeText", go.transform, Vector3.zero).AddComponent<Text>();
        ui.fireModeImage = Make("FireModeImage", go.transform, Vector3.zero).AddComponent<Image>();
        ui.fireModeSprites = new Sprite[] { Asset<Sprite>("Safe"), Asset<Sprite>("Single"), Asset<Sprite>("FullAuto"), Asset<Sprite>("Burst"), Asset<Sprite>("Other") };
        ui.lowAmmoMeshRenderer = Make("LowAmmoMesh", go.transform, Vector3.zero).AddComponent<MeshRenderer>();
        ui.normalAmmoMaterial = Asset<Material>("ammo normal");
        ui.lowAmmoMaterial = Asset<Material>("ammo low");
        // One pip per chamber, with chamberIndex matching the chamber array's index 0 to 5.
        for (int i = 0; i < 6; i++)
        {
            LaredoRevolverUI.ChamberPip pip = new LaredoRevolverUI.ChamberPip();
            pip.pipRenderer = Make("Pip" + i, go.transform, Vector3.zero).AddComponent<MeshRenderer>();
            pip.chamberIndex = i;
            pip.loadedMaterial = Asset<Material>("pip loaded");
            pip.emptySpentMaterial = Asset<Material>("pip empty");
            ui.chamberPips.Add(pip);
        }
        ui.roundsDisplayRenderer = Make("RoundsDisplay", go.transform, Vector3.zero).AddComponent<MeshRenderer>();
        // Only sharedMaterial is set here, and Describe likewise shows a renderer's shared
        // material, never its 'material'.
        ui.roundsDisplayRenderer.sharedMaterial = Asset<Material>("rounds");
        // The loop bound is inclusive, so it adds seven materials named 'rounds 0' to 'rounds 6',
        // one more than the chamber count.
        for (int i = 0; i <= 6; i++)
        {
            ui.roundsMaterials.Add(Asset<Material>("rounds " + i));
        }
        ui.meshesToHideWhenEmpty.Add(Make("CylinderMesh", go.transform, Vector3.zero));
        ui.meshesToHideWhenEmpty.Add(Make("LoadingGateMesh", go.transform, Vector3.zero));
        ui.reloadMesh = Make("ReloadMesh", go.transform, Vector3.zero);
        ui.warningAudioSource = Make("WarningAudio", go.transform, Vector3.zero).AddComponent<AudioSource>();
        ui.lowAmmoClip = Asset<AudioClip>("low ammo");
        ui.depletedAmmoClip = Asset<AudioClip>("ammo depleted");

        HammerAddon addon = go.AddComponent<HammerAddon>();
        // The revolver also has Trigger and Hammer children, so a bare 'Trigger' resolves to
        // whichever root matches first, and 'laredo/Trigger' picks this one.
        addon.Trigger = Make("Trigger", go.transform, new Vector3(0f, -0.03f, 0f)).transform;
        addon.Hammer = Make("Hammer", go.transform, new Vector3(0f, 0.03f, -0.04f)).transform;
        return go;
    }

    private static GameObject BuildWatch()
    {
        GameObject go = Make("watch", null, new Vector3(-0.2f, 1f, 0.3f));
        go.AddComponent<Rigidbody>();
        AddCollider(go, false);
        PocketWatch watch = go.AddComponent<PocketWatch>();
        // WatchLid is public and assigned directly; the remaining fields are private.
        watch.WatchLid = Make("Lid", go.transform, Vector3.zero).transform;
        // The engine sets private serialized fields by reflection, as here.
        SetSerialized(watch, "secondsHandle", Make("SecondHand", go.transform, Vector3.zero));
        SetSerialized(watch, "minutesHandle", Make("MinuteHand", go.transform, Vector3.zero));
        SetSerialized(watch, "hoursHandle", Make("HourHand", go.transform, Vector3.zero));
        SetSerialized(watch, "openCloseAudioSource", Make("LidAudio", go.transform, Vector3.zero).AddComponent<AudioSource>());
        SetSerialized(watch, "tickingAudioSource", Make("TickAudio", go.transform, Vector3.zero).AddComponent<AudioSource>());
        SetSerialized(watch, "openClip", Asset<AudioClip>("watch open"));
        SetSerialized(watch, "closeClip", Asset<AudioClip>("watch close"));
        SetSerialized(watch, "tickingClip", Asset<AudioClip>("tick"));
        return go;
    }

    private static void SetSerialized(Component target, string field, object value)
    {
        // GetField with NonPublic finds only fields declared on the component's exact class. A
        // misspelt name returns null, and the call then throws while the Scene is being
        // constructed.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    private static GameObject BuildBall()
    {
        GameObject go = Make("ball", null, new Vector3(0f, 1f, 1f));
        go.AddComponent<Rigidbody>();
        AddCollider(go, false);
        // The ball carries both a physical object and a SportsBall, so 'grab' and 'hit ball 3'
        // both apply to it.
        go.AddComponent<FVRPhysicalObject>();
        go.AddComponent<SportsBall>().ImpactAudioEvent = new AudioEvent { Name = "ball impact" };
        return go;
    }

    private static FVRViveHand BuildHand(string name, Vector3 position)
    {
        GameObject go = Make(name, null, position);
        // A hand is a trigger collider with no Rigidbody.
        AddCollider(go, true);
        FVRViveHand hand = go.AddComponent<FVRViveHand>();
        // The Palm child sits at the hand's origin, and the two-hand check measures the 0.15 m
        // distance from it.
        hand.PalmTransform = Make("Palm", go.transform, Vector3.zero).transform;
        hand.Display_Controller = Make("Controller", go.transform, Vector3.zero);
        return hand;
    }
}
