/*
 * Stand-in for the game, whose types sit in the global namespace: the fields the plug-in reads,
 * and each method it patches that C# can name, with the same name, a small visible effect and
 * NoInlining, so that a patch is reached. Methods the compiler makes (local functions such as
 * "<Outer>g__Local|13_0") are left out. Host controls: GameScene.Build, ChatBehaviour.TypeLine and
 * ChatBehaviour._chatMessages.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public enum GameCondition { NONE, IN_GAME }
public enum PlayerCondition { LOADING, LOADED }

public class Player : MonoBehaviour {
    public static Player _mainPlayer;
    public GameCondition _currentGameCondition;
    public PlayerCondition _currentPlayerCondition;
    public bool _bufferingStatus, _isHidden, _inChat, _inUI;
    public string _mapName = "";
    public PlayerVisual _pVisual;
    public PlayerCombat _pCombat;
    public ChatBehaviour _chatBehaviour;
    /// <summary>Only the local player's own components read the controls.</summary>
    internal static bool Owns(Component part) => _mainPlayer && _mainPlayer.gameObject == part.gameObject;
}

public class PlayerVisual : MonoBehaviour { public PlayerRaceModel _playerRaceModel; }
public class PlayerRaceModel : MonoBehaviour { public Transform _armatureTransform; }
public class PlayerTargeting : MonoBehaviour { }
public class TabMenu : MonoBehaviour { }

[DefaultExecutionOrder(-100)]
public class InputControlManager : MonoBehaviour {
    public static InputControlManager current;
    public KeyCode _attack = KeyCode.Mouse0, _block = KeyCode.Mouse1, _recall = KeyCode.R, _interact = KeyCode.F;
    public float _horiz_input, _vert_input;
    public bool IsInteractionInput => Input.GetKey(_interact);
    public bool IsInteractionInputDown => Input.GetKeyDown(_interact);
    void Awake() => current = this;
    void Update() => Handle_ControlInput();
    /// <summary>The movement axes, from WASD or the arrow keys.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Handle_ControlInput() {
        _horiz_input = Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow);
        _vert_input = Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow);
    }
    static float Axis(KeyCode key, KeyCode other) => Input.GetKey(key) || Input.GetKey(other) ? 1f : 0f;
}

public class PlayerMove : MonoBehaviour {
    public float _movSpeed = 4f;
    /// <summary>The local player walks by the input axes, turned to the camera's heading.</summary>
    void Update() {
        var input = InputControlManager.current;
        if (!Player.Owns(this) || !input) return;
        var heading = CameraFunction._current ? CameraFunction._current.transform.rotation : Quaternion.identity;
        transform.position += heading * new Vector3(input._horiz_input, 0f, input._vert_input) * (_movSpeed * Time.deltaTime);
    }
}

public class PlayerCombat : MonoBehaviour {
    public int _attackCount, _weaponSlot;
    public bool _weaponSheathed;
    public bool IsBlockInput { [MethodImpl(MethodImplOptions.NoInlining)] get => InputControlManager.current && Input.GetKey(InputControlManager.current._block); }
    public bool IsChargeAttackInput { [MethodImpl(MethodImplOptions.NoInlining)] get => InputControlManager.current && Input.GetKey(InputControlManager.current._attack); }
    void Update() {
        if (!Player.Owns(this) || !InputControlManager.current) return;
        Client_Handle_QuickSwapWeaponControl(); Client_Handle_WeaponSheatheControl();
        if (Input.GetKeyDown(InputControlManager.current._attack)) Init_Attack();
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Init_Attack() => _attackCount++;
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Client_Handle_QuickSwapWeaponControl() { if (Input.GetKeyDown(KeyCode.Alpha3)) _weaponSlot = 1 - _weaponSlot; }
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Client_Handle_WeaponSheatheControl() { if (Input.GetKeyDown(KeyCode.Z)) _weaponSheathed = !_weaponSheathed; }
}

public class PlayerCasting : MonoBehaviour {
    public int _skillsCast;
    void Update() { if (Player.Owns(this)) Client_SkillControl(); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Client_SkillControl() { if (Input.GetKeyDown(KeyCode.Alpha1)) _skillsCast++; }
}

public class PlayerPvp : MonoBehaviour {
    public bool _pvpEnabled;
    void Update() { if (Player.Owns(this)) Handle_LocalPvPControl(); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Handle_LocalPvPControl() { if (Input.GetKeyDown(KeyCode.P)) _pvpEnabled = !_pvpEnabled; }
}

public class PlayerInteract : MonoBehaviour {
    public int _interactions;
    void Update() { if (Player.Owns(this)) Handle_InteractControl(); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Handle_InteractControl() { if (InputControlManager.current && InputControlManager.current.IsInteractionInputDown) _interactions++; }
}

public class QuickItemActionBarGUI : MonoBehaviour {
    public int _itemsUsed;
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update() { if (Input.GetKeyDown(KeyCode.Alpha2)) _itemsUsed++; }
}

public class InGameUI : MonoBehaviour {
    public GameObject _gameMenu;
    void Update() => Handle_InGameUI();
    /// <summary>Escape opens or closes the game's menu.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Handle_InGameUI() {
        if (!Input.GetKeyDown(KeyCode.Escape) || !_gameMenu) return;
        _gameMenu.SetActive(!_gameMenu.activeSelf);
        if (Player._mainPlayer) Player._mainPlayer._inUI = _gameMenu.activeSelf;
    }
}

/// <summary>The camera rig: a pivot that follows an object, with the camera behind it.</summary>
public class CameraFunction : MonoBehaviour {
    public static CameraFunction _current;
    public Vector3 positionAdjust = new(0f, 1.6f, 0f);
    public Transform _CameraFollowObj;
    public bool _initCameraOverride;
    void Awake() => _current = this;
    void Update() => Handle_CameraControl();
    void LateUpdate() => FollowTargetObj();
    /// <summary>Q and E turn the camera at 90° a second.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Handle_CameraControl() {
        float turn = (Input.GetKey(KeyCode.E) ? 1f : 0f) - (Input.GetKey(KeyCode.Q) ? 1f : 0f);
        if (turn != 0f) transform.rotation = Quaternion.AngleAxis(turn * 90f * Time.deltaTime, Vector3.up) * transform.rotation;
    }
    /// <summary>
    /// The pivot eases halfway to the followed object plus the offset each frame, and snaps there
    /// when it lags by more than four offsets (a teleport or a map change).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FollowTargetObj() {
        if (!_CameraFollowObj) return;
        Vector3 goal = _CameraFollowObj.position + positionAdjust;
        bool far = Vector3.Distance(transform.position, goal) > 4f * Vector3.Magnitude(positionAdjust);
        transform.position = far ? goal : Vector3.Lerp(transform.position, goal, .5f);
    }
    /// <summary>Puts the pivot at the followed object plus the offset, facing as it faces.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CameraReset() {
        if (!_CameraFollowObj) return;
        transform.position = _CameraFollowObj.position + positionAdjust;
        transform.rotation = _CameraFollowObj.rotation;
    }
}

/// <summary>The camera itself, a child of the rig, set back from the pivot by the zoom.</summary>
public class CameraCollision : MonoBehaviour {
    public static CameraCollision _current;
    public float maxDistance = 8f, minDistance = 2f;
    public float _zoomDistance = 5f;
    float _groundDistance;
    void Awake() => _current = this;
    /// <summary>
    /// The chosen zoom stays within the far limit and is kept as a share of it; the distance used
    /// runs from the near to the far limit by that share, then comes in before the ground, though
    /// never nearer than 2.75.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void LateUpdate() {
        Handle_DetectGroundLayer();
        if (_zoomDistance > maxDistance) _zoomDistance = maxDistance;
        float share = _zoomDistance / Mathf.Max(maxDistance, .01f);
        float distance = share >= 1f ? maxDistance : Mathf.Lerp(minDistance, maxDistance, share);
        distance = Mathf.Min(distance, Mathf.Max(_groundDistance, 2.75f));
        transform.localPosition = new Vector3(0f, 0f, -distance);
    }
    /// <summary>
    /// Looking up sets the camera down as it backs away: it may back off until it is 0.6 above the
    /// ground (y 0); a level or downward view is held only by the far limit.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Handle_DetectGroundLayer() {
        var pivot = transform.parent;
        float rise = pivot ? pivot.forward.y : 0f;
        _groundDistance = rise > .01f ? (pivot.position.y - .6f) / rise : maxDistance;
    }
}

public class ChatBehaviourAssets : MonoBehaviour {
    public CanvasGroup[] _chatTextGroups;
    public CanvasGroup _gameLogicGroup;
}

public class ChatBehaviour : MonoBehaviour {
    public static ChatBehaviour _current;
    public bool _focusedInChat;
    public ChatBehaviourAssets _chatAssets;
    /// <summary>Host control: every line the chat has shown, oldest first.</summary>
    public readonly List<string> _chatMessages = new();
    GameObject _chatBubbleObject;
    string _typedLine = "";
    void Awake() {
        _current = this;
        _chatBubbleObject = new GameObject("Chat Bubble");
        _chatBubbleObject.transform.SetParent(transform, false); _chatBubbleObject.SetActive(false);
    }
    /// <summary>Host control: the player opens the chat and types this line.</summary>
    public void TypeLine(string line) {
        _typedLine = line; _focusedInChat = true;
        var player = GetComponent<Player>(); if (player) player._inChat = true;
    }
    /// <summary>Enter sends the typed line, then closes the chat; every text group shows.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update() {
        if (_focusedInChat && Input.GetKeyDown(KeyCode.Return)) {
            if (_typedLine.Length > 0) Send_ChatMessage(_typedLine);
            _typedLine = ""; _focusedInChat = false;
            var player = GetComponent<Player>(); if (player) player._inChat = false;
        }
        if (_chatAssets && _chatAssets._chatTextGroups != null)
            foreach (var group in _chatAssets._chatTextGroups) if (group) group.alpha = 1f;
    }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Send_ChatMessage(string message) { _chatMessages.Add(name + ": " + message); _chatBubbleObject.SetActive(true); }
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Init_GameLogicMessage(string message) => _chatMessages.Add(message);
}

public class SettingsManager : MonoBehaviour {
    public static SettingsManager _current;
    Button _videoSettingsButton;
    Canvas _settingsMenuCanvas;
    /// <summary>
    /// Builds the settings menu, closed: a broad panel and a video-settings button, each with the
    /// game's sprite, the button's caption in the game's font.
    /// </summary>
    void Awake() {
        _current = this;
        var menu = new GameObject("Settings Menu", typeof(RectTransform), typeof(Canvas));
        menu.transform.SetParent(transform, false); menu.SetActive(false);
        _settingsMenuCanvas = menu.GetComponent<Canvas>();
        var panel = GameScene.Part(menu.transform, "Settings Panel", 720f, 520f).AddComponent<Image>();
        panel.sprite = new Sprite("Settings frame", new Rect(0f, 0f, 128f, 128f), new Vector4(20f, 20f, 20f, 20f));
        var button = GameScene.Part(panel.transform, "Video Settings", 160f, 34f);
        var image = button.AddComponent<Image>(); image.sprite = new Sprite("Button frame", new Rect(0f, 0f, 64f, 32f), new Vector4(8f, 8f, 8f, 8f));
        _videoSettingsButton = button.AddComponent<Button>(); _videoSettingsButton.targetGraphic = image;
        var label = GameScene.Part(button.transform, "Label", 150f, 30f).AddComponent<Text>(); label.text = "Video"; label.font = new Font("Game font");
    }
}

public static class GameScene {
    /// <summary>
    /// Host control: builds the local player's scene, the player in game and loaded with its
    /// visual, combat, movement, chat and interaction; the camera following it; the input
    /// manager, event system, game menu and settings menu. Returns the player.
    /// </summary>
    public static Player Build() {
        new GameObject("Input Control Manager").AddComponent<InputControlManager>();
        new GameObject("Event System").AddComponent<EventSystem>();
        var body = new GameObject("Player");
        var player = body.AddComponent<Player>(); Player._mainPlayer = player;
        player._currentGameCondition = GameCondition.IN_GAME; player._currentPlayerCondition = PlayerCondition.LOADED; player._mapName = "Meadow";
        body.AddComponent<CharacterController>();
        player._pVisual = Part(body.transform, "Visual").AddComponent<PlayerVisual>();
        player._pVisual._playerRaceModel = Part(player._pVisual.transform, "Race Model").AddComponent<PlayerRaceModel>();
        player._pVisual._playerRaceModel._armatureTransform = Part(player._pVisual._playerRaceModel.transform, "Armature").transform;
        player._pCombat = body.AddComponent<PlayerCombat>();
        body.AddComponent<PlayerMove>(); body.AddComponent<PlayerCasting>(); body.AddComponent<PlayerPvp>(); body.AddComponent<PlayerInteract>();
        player._chatBehaviour = body.AddComponent<ChatBehaviour>();
        var chat = new GameObject("Chat", typeof(RectTransform), typeof(Canvas)).AddComponent<ChatBehaviourAssets>();
        chat._gameLogicGroup = Part(chat.transform, "Game Logic").AddComponent<CanvasGroup>();
        chat._chatTextGroups = new[] { Part(chat.transform, "Global").AddComponent<CanvasGroup>(), Part(chat.transform, "Party").AddComponent<CanvasGroup>(), chat._gameLogicGroup };
        player._chatBehaviour._chatAssets = chat;
        var rig = new GameObject("Camera Rig").AddComponent<CameraFunction>();
        var lens = Part(rig.transform, "Main Camera"); lens.AddComponent<Camera>(); lens.AddComponent<CameraCollision>();
        rig._CameraFollowObj = body.transform; rig.CameraReset();
        var ui = new GameObject("In Game UI", typeof(RectTransform), typeof(Canvas));
        var menu = Part(ui.transform, "Game Menu"); menu.SetActive(false);
        Part(menu.transform, "Title").AddComponent<Text>().text = "Game menu (Esc closes)";
        ui.AddComponent<InGameUI>()._gameMenu = menu; ui.AddComponent<QuickItemActionBarGUI>();
        new GameObject("Settings Manager").AddComponent<SettingsManager>();
        return player;
    }
    internal static GameObject Part(Transform parent, string name, float width = 100f, float height = 100f) {
        var part = new GameObject(name, typeof(RectTransform)); part.transform.SetParent(parent, false);
        ((RectTransform)part.transform).sizeDelta = new Vector2(width, height);
        return part;
    }
}
