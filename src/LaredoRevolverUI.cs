/*
 * Mirrors the state of a FistVR Revolver onto the gun's visual and UI elements every frame. Update
 * finds the revolver and counts chambers holding an unfired round. That count feeds the text
 * counters, low-ammo material, chamber pips, rounds display, empty-gun meshes and optional warning
 * sounds and blink. Start must run first: NullCheck caches which Text and Image fields are set,
 * and CacheMaterialInstance takes the material copy the offset display writes to.
 * _previousAmmoCount is stored at the end of each Update so warnings can detect transitions
 * between frames.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using FistVR;

public class LaredoRevolverUI : MonoBehaviour
{
    [Header("Low Ammo Indicator Mesh")]
    [Tooltip("The MeshRenderer of the mesh that should change material based on ammo count.")]
    public MeshRenderer lowAmmoMeshRenderer;
    [Tooltip("The material to use when ammo is high (e.g., Yellow at 4-6 rounds).")]
    public Material normalAmmoMaterial;
    [Tooltip("The material to use when ammo is low (e.g., Red at 3 or fewer rounds).")]
    public Material lowAmmoMaterial;
    [Tooltip("The ammo threshold at or below which the material swaps to lowAmmoMaterial.")]
    public int lowAmmoThreshold = 3;

    [Header("Rounds Left Display (Texture Offset or Material Swap)")]
    [Tooltip("The MeshRenderer used to display the rounds-left counter on the physical gun.")]
    public MeshRenderer roundsDisplayRenderer;

    [Header("Revolver Chamber Pips")]
    [Tooltip("List of custom chamber pips to update. Map each pip renderer to its physical chamber index.")]
    public List<ChamberPip> chamberPips = new List<ChamberPip>();
    
    [Tooltip("If true, the display will swap materials from the list below. If false, it will modify texture offset.")]
    public bool useMaterialSwapForRounds = false;
    [Tooltip("List of materials representing rounds left. Index 0 is 0 rounds, Index 1 is 1 round, up to Index 6.")]
    public List<Material> roundsMaterials = new List<Material>();
    [Tooltip("If using texture offset, this is the shader property name (usually _MainTex).")]
    public string texturePropertyName = "_MainTex";
    [Tooltip("The offset step per round (e.g. x: 0.1, y: 0.0). The offset will be calculated as currentAmmo * offsetStep.")]
    public Vector2 offsetStep = new Vector2(0.1f, 0f);

    [Header("Empty State & Reload Mesh")]
    [Tooltip("Meshes that will be hidden when the revolver has 0 rounds left.")]
    public List<GameObject> meshesToHideWhenEmpty = new List<GameObject>();
    [Tooltip("The reload indicator mesh that pops up when there are 0 rounds left.")]
    public GameObject reloadMesh;
    [Tooltip("The interval (in seconds) at which the reload mesh flickers on and off when empty.")]
    public float reloadFlickerInterval = 1f;

    [Header("Legacy Ammo Counter Settings (UI Text)")]
    [Tooltip("Optional text to display ammo left in the gun.")]
    public Text UItext;
    [Tooltip("Optional text to display maximum ammo.")]
    public Text MaxAmmoText;
    [Tooltip("Text to display the type of ammo.")]
    public Text ammoTypeText;
    
    [Tooltip("Adds a minimum character count.")]
    public bool AddMinCharLength;
    [Tooltip("If MinCharLength is 2 and rounds left is 5, it will display 05 instead of 5.")]
    public int MinCharLength = 0;
    [Tooltip("Toggles ticking display transition rather than instant value changes.")]
    public bool enableDispLerp;
    [Tooltip("MaxAmmo will also lerp according to the DispLerpAmt.")]
    public bool enableLerpForMaxAmmo;
    [Range(0f, 0.2f)]
    public float DispLerpAmt;

    [Header("Fire Mode Display (Optional)")]
    [Tooltip("Text to display the fire mode (e.g., Safe, Single).")]
    public Text fireModeText;
    [Tooltip("Image to display fire mode visually.")]
    public Image fireModeImage;
    [Tooltip("Sprites for each fire mode: 0=Safe, 1=Single, 2=FullAuto, 3=Burst, 4=Other.")]
    public Sprite[] fireModeSprites;

    [Header("Low Ammo Warning (Optional)")]
    [Tooltip("Percentage of max ammo at which the warning triggers (e.g. 25 means 25%).")]
    [Range(0f, 100f)]
    public float lowAmmoThresholdPercent = 25f;
    [Tooltip("Enable sound and blink effects when ammo drops to a percentage of max.")]
    public bool enableLowAmmoWarning = false;
    [Tooltip("AudioSource used to play warning sounds.")]
    public AudioSource warningAudioSource;
    [Tooltip("Sound played once when ammo drops to or below the low ammo threshold.")]
    public AudioClip lowAmmoClip;
    [Tooltip("Sound played once when ammo is fully depleted (0 rounds).")]
    public AudioClip depletedAmmoClip;
    [Tooltip("Enable blinking on the ammo text when at or below the low ammo threshold.")]
    public bool enableLowAmmoBlink = false;
    [Tooltip("How many times per second the text blinks on/off.")]
    public float blinkRate = 4f;

    /// <summary>
    /// Looked up from Update until a revolver is found. While it is null, the getters return 0
    /// rounds, 6 max and N/A.
    /// </summary>
    private Revolver _revolver;
    /// <summary>
    /// Last value shown by each text counter, carried between frames so LerpInt can step from it.
    /// </summary>
    private int lastAmountOfBullets;
    private int lastAmountOfMaxBullets;
    private bool _hasPlayedLowAmmoSound;
    private bool _hasPlayedDepletedSound;
    /// <summary>
    /// Starts at -1, which counts as empty, so a gun that starts at 0 rounds does not play the
    /// depleted clip on its first frame.
    /// </summary>
    private int _previousAmmoCount = -1;
    private bool _isBlinking;
    private float _blinkTimer;
    private float _flickerTimer;
    private bool _flickerState = true;
    private Material _instantiatedRoundsMaterial;

    /// <summary>
    /// Set once by NullCheck from Start. Text or Image fields assigned later are ignored until
    /// NullCheck is called again.
    /// </summary>
    private bool _isUItextNotNull;
    private bool _isMaxAmmoTextNotNull;
    private bool _isammoTypeTextNotNull;
    private bool _isfireModeTextNotNull;
    private bool _isfireModeImageNotNull;

    private void Start()
    {
        NullCheck();
        CacheMaterialInstance();
    }

    private void GetRevolverReference()
    {
        if (_revolver == null)
        {
            // The component on this object is tried first, then its parents.
            _revolver = GetComponent<Revolver>() ?? GetComponentInParent<Revolver>();
        }
    }

    private void CacheMaterialInstance()
    {
        if (roundsDisplayRenderer != null && !useMaterialSwapForRounds)
        {
            // Reading material rather than sharedMaterial gives this renderer its own copy, so
            // offset changes do not reach other objects sharing the asset.
            _instantiatedRoundsMaterial = roundsDisplayRenderer.material;
        }
    }

    private void OnDestroy()
    {
        // The copy taken in CacheMaterialInstance is not freed with the renderer.
        if (_instantiatedRoundsMaterial != null)
        {
            Destroy(_instantiatedRoundsMaterial);
        }
    }

    private void Update()
    {
        GetRevolverReference();

        int currentAmmo = GetAmmoCount();
        int maxAmmo = GetMaxAmmoCount();

        // Update Legacy Text displays
        if (_isUItextNotNull)
        {
            // lastAmountOfBullets is passed by ref so the helper can store what it displayed for
            // the next frame's lerp.
            UItext.text = CalculateAmmoCounterAmount(currentAmmo, ref lastAmountOfBullets, enableDispLerp, DispLerpAmt, AddMinCharLength, MinCharLength);
        }

        if (_isMaxAmmoTextNotNull)
        {
            MaxAmmoText.text = CalculateAmmoCounterAmount(maxAmmo, ref lastAmountOfMaxBullets, enableLerpForMaxAmmo, DispLerpAmt, AddMinCharLength, MinCharLength);
        }

        if (_isammoTypeTextNotNull)
        {
            ammoTypeText.text = GetAmmoType();
        }

        // Fire Mode UI updates
        if (_isfireModeTextNotNull || _isfireModeImageNotNull)
        {
            string fireMode = GetFireMode();
            if (_isfireModeTextNotNull)
                fireModeText.text = fireMode;

            if (_isfireModeImageNotNull && fireModeSprites != null && fireModeSprites.Length > 0)
            {
                // Single and DoubleAction both map to sprite 1, and any other string maps to 4.
                int spriteIndex = GetSpriteIndexForMode(fireMode);
                if (spriteIndex >= 0 && spriteIndex < fireModeSprites.Length)
                    fireModeImage.sprite = fireModeSprites[spriteIndex];
            }
        }

        // Update physical low ammo mesh renderer
        UpdateLowAmmoMesh(currentAmmo);

        // Update chamber pips
        UpdatePips();

        // Update rounds-left counter screen
        UpdateRoundsDisplay(currentAmmo);

        // Update empty gun visibility & flicker reload mesh
        UpdateEmptyGunVisuals(currentAmmo);

        // Validate low ammo warnings
        if (enableLowAmmoWarning)
        {
            UpdateLowAmmoWarning(currentAmmo, maxAmmo);
        }
        else
        {
            ResetWarningState();
        }

        // Stored after all updates so that next frame UpdateLowAmmoWarning compares against this
        // frame's count.
        _previousAmmoCount = currentAmmo;
    }

    private void UpdateLowAmmoMesh(int currentAmmo)
    {
        if (lowAmmoMeshRenderer == null) return;

        Material targetMat = currentAmmo > lowAmmoThreshold ? normalAmmoMaterial : lowAmmoMaterial;
        // Comparing before assigning avoids rewriting the same material every frame; a null target
        // leaves the current material shown.
        if (targetMat != null && lowAmmoMeshRenderer.sharedMaterial != targetMat)
        {
            lowAmmoMeshRenderer.sharedMaterial = targetMat;
        }
    }

    private void UpdatePips()
    {
        if (chamberPips == null) return;

        for (int i = 0; i < chamberPips.Count; i++)
        {
            var pip = chamberPips[i];
            if (pip == null || pip.pipRenderer == null)
            {
                continue;
            }

            bool isLoaded = false;
            // A pip whose chamberIndex is outside the cylinder, or any pip while no revolver is
            // found, is treated as not loaded.
            if (_revolver != null && _revolver.Chambers != null && 
                pip.chamberIndex >= 0 && pip.chamberIndex < _revolver.Chambers.Length)
            {
                var chamber = _revolver.Chambers[pip.chamberIndex];
                // Same loaded test as GetAmmoCount, so the pips and the counter agree.
                if (chamber != null && chamber.IsFull && !chamber.IsSpent)
                {
                    isLoaded = true;
                }
            }

            Material targetMat = isLoaded ? pip.loadedMaterial : pip.emptySpentMaterial;
            if (targetMat != null && pip.pipRenderer.sharedMaterial != targetMat)
            {
                pip.pipRenderer.sharedMaterial = targetMat;
            }
        }
    }

    private void UpdateRoundsDisplay(int currentAmmo)
    {
        if (roundsDisplayRenderer == null) return;

        if (useMaterialSwapForRounds)
        {
            // Example: with seven materials, counts 0 to 6 each pick their own entry; any larger
            // count leaves the last material shown.
            if (roundsMaterials != null && currentAmmo >= 0 && currentAmmo < roundsMaterials.Count)
            {
                Material targetMat = roundsMaterials[currentAmmo];
                if (targetMat != null && roundsDisplayRenderer.sharedMaterial != targetMat)
                {
                    roundsDisplayRenderer.sharedMaterial = targetMat;
                }
            }
        }
        else
        {
            if (_instantiatedRoundsMaterial != null)
            {
                // The offset grows linearly with the count, so the texture must lay out its digits
                // at offsetStep spacing.
                Vector2 targetOffset = new Vector2(currentAmmo * offsetStep.x, currentAmmo * offsetStep.y);
                _instantiatedRoundsMaterial.SetTextureOffset(texturePropertyName, targetOffset);
            }
        }
    }

    private void UpdateEmptyGunVisuals(int currentAmmo)
    {
        if (currentAmmo == 0)
        {
            // Hide specified meshes
            if (meshesToHideWhenEmpty != null)
            {
                for (int i = 0; i < meshesToHideWhenEmpty.Count; i++)
                {
                    GameObject m = meshesToHideWhenEmpty[i];
                    if (m != null && m.activeSelf)
                    {
                        m.SetActive(false);
                    }
                }
            }

            // Flicker reload mesh
            if (reloadMesh != null)
            {
                // The mesh starts visible, because _flickerState begins true and is reset to true
                // whenever rounds come back.
                _flickerTimer += Time.deltaTime;
                if (_flickerTimer >= reloadFlickerInterval)
                {
                    _flickerState = !_flickerState;
                    _flickerTimer = 0f;
                }
                reloadMesh.SetActive(_flickerState);
            }
        }
        else
        {
            // Re-enable specified meshes
            if (meshesToHideWhenEmpty != null)
            {
                for (int i = 0; i < meshesToHideWhenEmpty.Count; i++)
                {
                    GameObject m = meshesToHideWhenEmpty[i];
                    if (m != null && !m.activeSelf)
                    {
                        m.SetActive(true);
                    }
                }
            }

            // Hide and reset reload mesh
            if (reloadMesh != null && reloadMesh.activeSelf)
            {
                reloadMesh.SetActive(false);
            }
            // Reset here so the next empty period starts with the mesh shown for a full interval.
            _flickerTimer = 0f;
            _flickerState = true;
        }
    }

    private void UpdateLowAmmoWarning(int currentAmmo, int maxAmmo)
    {
        bool isNowLow = false;
        bool wasPreviouslyLow = false;

        // With no chambers both flags stay false, which also keeps the division below from running
        // with a zero divisor.
        if (maxAmmo > 0)
        {
            if (currentAmmo > 0)
            {
                // Example: 1 of 6 rounds is 16.7%, low under the default 25.
                float pct = ((float)currentAmmo / maxAmmo) * 100f;
                isNowLow = pct <= lowAmmoThresholdPercent;
            }

            if (_previousAmmoCount > 0)
            {
                float prevPct = ((float)_previousAmmoCount / maxAmmo) * 100f;
                wasPreviouslyLow = prevPct <= lowAmmoThresholdPercent;
            }
        }

        // Play low ammo percentage sound
        if (isNowLow && !wasPreviouslyLow)
        {
            PlayWarningClip(lowAmmoClip);
        }

        // Play final depleted sound when reaching 0
        if (currentAmmo <= 0)
        {
            // Plays only when the previous frame still had rounds, and at most once until the
            // marker below is cleared.
            bool wasEmpty = (_previousAmmoCount <= 0);
            if (!wasEmpty && !_hasPlayedDepletedSound)
            {
                PlayWarningClip(depletedAmmoClip);
                _hasPlayedDepletedSound = true;
            }
        }

        // Reset depleted sound marker if the gun is reloaded above threshold
        if (maxAmmo > 0 && currentAmmo > 0)
        {
            float pct = ((float)currentAmmo / maxAmmo) * 100f;
            // Loading just one round into six chambers (16.7%) leaves the marker set, so emptying
            // again plays no second depleted clip.
            if (pct > lowAmmoThresholdPercent)
            {
                _hasPlayedDepletedSound = false;
            }
        }

        // Blink UItext logic
        if (enableLowAmmoBlink && _isUItextNotNull && (isNowLow || _hasPlayedDepletedSound))
        {
            _isBlinking = true;
            _blinkTimer += Time.deltaTime;
            float interval = blinkRate > 0f ? 1f / blinkRate : 1f;
            // Example at blinkRate 4: the interval is 0.25 s and the text shows for the first
            // 0.125 s of each. A rate of 0 or below falls back to 1 s.
            bool isVisible = (_blinkTimer % interval) < (interval * 0.5f);
            UItext.enabled = isVisible;
        }
        else if (_isBlinking)
        {
            _isBlinking = false;
            _blinkTimer = 0f;
            if (_isUItextNotNull) UItext.enabled = true;
        }
    }

    /// <summary>
    /// Runs every frame while warnings are off, so turning them back on starts with no sound
    /// markers set.
    /// </summary>
    private void ResetWarningState()
    {
        if (_isBlinking)
        {
            _isBlinking = false;
            _blinkTimer = 0f;
            if (_isUItextNotNull) UItext.enabled = true;
        }
        _hasPlayedLowAmmoSound = false;
        _hasPlayedDepletedSound = false;
    }

    private void PlayWarningClip(AudioClip clip)
    {
        if (clip != null && warningAudioSource != null)
        {
            warningAudioSource.PlayOneShot(clip);
        }
    }

    // --- Core Ammo & State Retrieval Helpers ---

    private int GetAmmoCount()
    {
        // Counts only chambers that are full and unspent; empty and fired chambers are skipped.
        if (_revolver == null) return 0;

        int ammo = 0;
        if (_revolver.Chambers != null)
        {
            for (int i = 0; i < _revolver.Chambers.Length; i++)
            {
                var chamber = _revolver.Chambers[i];
                if (chamber != null && chamber.IsFull && !chamber.IsSpent)
                {
                    ammo++;
                }
            }
        }
        return ammo;
    }

    private int GetMaxAmmoCount()
    {
        if (_revolver != null && _revolver.Chambers != null)
        {
            return _revolver.Chambers.Length;
        }
        // Six is reported when no revolver or chamber array is available.
        return 6; // Standard fallback
    }

    private string GetAmmoType()
    {
        if (_revolver != null)
        {
            // The ammo type is built from the first entry of the chamber round list; an empty
            // string is returned when there is none.
            List<FireArmRoundClass> roundList = _revolver.GetChamberRoundList();
            if (roundList != null && roundList.Count > 0)
                return AM.GetFullRoundName(_revolver.RoundType, roundList[0]);
        }

        return string.Empty;
    }

    private string GetFireMode()
    {
        if (_revolver == null) return "N/A";
        if (_revolver.IsDoubleActionTrigger)
            return "DoubleAction";
        return "Single";
    }

    /// <summary>
    /// Maps the strings from GetFireMode to sprite slots; N/A falls to the default of 4.
    /// </summary>
    private int GetSpriteIndexForMode(string mode)
    {
        switch (mode)
        {
            case "Safe":
                return 0;
            case "Single":
                return 1;
            case "DoubleAction":
                return 1;
            default:
                return 4;
        }
    }

    public static string CalculateAmmoCounterAmount(int currentammo, ref int lastammo, bool lerp = false, float lerpAmt = 0f, bool pad = false, int padAmt = 0)
    {
        // Lerping happens before padding, and the stepped value, not the target, is stored in
        // lastammo so the next frame continues from it.
        if (lerp)
            currentammo = LerpInt(lastammo, currentammo, lerpAmt);

        string text = currentammo.ToString();
        if (pad)
            text = PadStringNumberToAmt(text, padAmt);

        lastammo = currentammo;
        return text;
    }

    public static string PadStringNumberToAmt(string str, int minCharLength)
    {
        // Example: "5" with 2 gives "05". When the string is already as long or longer, num is 0
        // or negative and nothing is added or cut.
        int num = minCharLength - str.Length;
        for (int i = 0; i < num; i++)
            str = "0" + str;

        return str;
    }

    public static int LerpInt(int a, int b, float lerp)
    {
        // Rounds toward the target: from 2 toward 6 at 0.2 gives 2.8, shown as 3, and from 6
        // toward 5 gives 5.8, shown as 5.
        float f = Mathf.Lerp(a, b, lerp);
        return b > a ? Mathf.CeilToInt(f) : Mathf.FloorToInt(f);
    }

    /// <summary>
    /// Public, so it can be called again after display fields are assigned at runtime.
    /// </summary>
    public void NullCheck()
    {
        _isammoTypeTextNotNull = (ammoTypeText != null);
        _isMaxAmmoTextNotNull = (MaxAmmoText != null);
        _isUItextNotNull = (UItext != null);
        _isfireModeTextNotNull = (fireModeText != null);
        _isfireModeImageNotNull = (fireModeImage != null);
    }

    // --- Custom Inspector Classes ---

    [System.Serializable]
    public class ChamberPip
    {
        [Tooltip("The MeshRenderer representing this chamber's physical UI pip.")]
        public MeshRenderer pipRenderer;
        /// <summary>
        /// Used as a direct index into the revolver's Chambers array, checked against its length in
        /// UpdatePips.
        /// </summary>
        [Tooltip("The index of the cylinder chamber (0 to 5) this pip represents.")]
        public int chamberIndex;
        [Tooltip("The material to use when the chamber is loaded (unfired).")]
        public Material loadedMaterial;
        [Tooltip("The material to use when the chamber is empty or has a spent casing.")]
        public Material emptySpentMaterial;
    }
}
