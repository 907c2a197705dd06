/*
 * Turns keyboard, software-mouse and InControl gamepad state into held, pressed and released
 * bitmasks plus a 2D axis each frame. It keeps these for each controller slot, for each player and
 * for all input combined. Each Update polls InControl and moves the cursor from mouse deltas. It
 * then fills every controller slot through UpdateSingleInput, which also ORs into the combined
 * masks, and finally points each player's entry at its controller's slot. Custom bindings are
 * captured by StartBinding and then one UpdateBinding call per frame, stored as ControllerBinding
 * records matched by device id and name, and saved or restored through Sync.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using InControl;
using XInputDotNetPure;

/// <summary>
/// Input system
/// </summary>
public class SystemInput : Singleton<SystemInput>, ISaveable
{
	// version of input std to save
	private static readonly int SAVE_VERSION = 1;
	/// <summary>
	/// Sync stops loading when the stored version is below this, returning before the current
	/// bindings are cleared.
	/// </summary>
	private static readonly int SAVE_VERSION_REQUIRED = 1;
	
	// amount of time required to change animation direction (high before changes)
	private static readonly float DIRECTION_BUTTON_CHANGE_TIME = 0.2f;
	/// <summary>
	/// Each auto-repeat of a held direction shortens the next interval by this factor: 0.2s, then
	/// 0.18s, 0.162s, 0.146s and so on until the minimum below takes over.
	/// </summary>
	private static readonly float DIRECTION_BUTTON_CHANGE_TIME_MULT = 0.9f; // decrease button change time over time
	/// <summary>
	/// Floor for the repeat interval: 0.2 times 0.9 seven times would be about 0.096s, so the
	/// eighth and later intervals stay at 0.1s.
	/// </summary>
	private static readonly float DIRECTION_BUTTON_CHANGE_TIME_MIN = 0.1f;
	
	// amount of time required to bind a pad button to an input
	private static readonly float BIND_TIME = 0.5f;
	
	// string input axes
	private static readonly string STR_MOUSEAXISX = "mouse x";
	/// <summary>
	/// Axis names read with Input.GetAxis each frame to move the software cursor; UpdateMouseInput
	/// scales the readings by m_mouseSensitivity.
	/// </summary>
	private static readonly string STR_MOUSEAXISY = "mouse y";
	
	// names for all the keyboard devices
	private static readonly string[] KEYBOARD_DEVICE_NAMES = { "k1", "k2", "k3", "k4" };
	
	// the amount of time before you lose the mouse
	private static readonly float MOUSE_IDLE_TIME = 1.5f;
	
	// button names for binding
	private static readonly string[] INPUT_BIND_STRINGS_NARROW = { "right", "down", "left", "right", "up", "down", "button A\n(attack\n/accept)", "button B\n(special\n/back)", "button C\n(start\n/pause)" };
	/// <summary>
	/// Both prompt tables are indexed by the numeric eInput value taken from the bind order, not by
	/// stage number, so their entries must stay lined up with the eInput enum; the narrow table
	/// only adds line breaks.
	/// </summary>
	private static readonly string[] INPUT_BIND_STRINGS = { "right", "down", "left", "right", "up", "down", "button A\n(attack/accept)", "button B\n(special/back)", "button C\n(start/pause)" };
	
	// binding order for all fields of input controller (excluding original switches/axes)
	private static readonly eInput[] INPUT_BIND_ORDER = { eInput.Left, eInput.Right, eInput.Up, eInput.Down, eInput.Action, eInput.Alt, eInput.Start };
	/// <summary>
	/// Keyboards bind one stage fewer because Start is left out; Update always passes false for a
	/// keyboard slot's Start, and Escape reaches pausing through GetShouldPause instead.
	/// </summary>
	private static readonly eInput[] INPUT_BIND_ORDER_KEYBOARD = { eInput.Left, eInput.Right, eInput.Up, eInput.Down, eInput.Action, eInput.Alt };
	
	// list of keycodes for checking keyboard assignment
	private static readonly KeyCode[] KEYCODES_ARRAY = (KeyCode[])Enum.GetValues(typeof(KeyCode));
	
	// the first KeyCode that is no longer checked
	private static readonly int KEYCODE_MAX_VALID = Mathf.Min((int)KeyCode.Mouse0, (int)KeyCode.JoystickButton0);
	
	//_/_/_/_/_/_/_/_/_/_/_/_/_/ OUYA SWITCH BEGIN
	private static readonly InputControlType[] INCONTROL_CODES_ARRAY = { InputControlType.Action1, InputControlType.Action2, InputControlType.Action3, InputControlType.Action4, InputControlType.LeftTrigger, InputControlType.RightTrigger, InputControlType.LeftBumper, InputControlType.RightBumper, InputControlType.Back, InputControlType.Start, InputControlType.Select, InputControlType.System, InputControlType.Pause, InputControlType.Menu, InputControlType.Button0, InputControlType.Button1, InputControlType.Button2, InputControlType.Button3, InputControlType.Button4, InputControlType.Button5, InputControlType.Button6, InputControlType.Button7, InputControlType.Button8, InputControlType.Button9, InputControlType.Button10, InputControlType.Button11, InputControlType.Button12, InputControlType.Button13, InputControlType.Button14, InputControlType.Button15, InputControlType.Button16, InputControlType.Button17, InputControlType.Button18, InputControlType.Button19 };
	//_/_/_/_/_/_/_/_/_/_/_/_/_/ OUYA SWITCH END
	
	/// <summary>
	/// blank controller input which enables all controllers
	/// </summary>
	private static readonly ControllerInput NULL_CONTROLLER_INPUT = new ControllerInput();
	
	/// <summary>
	/// where all invalid ids are set to
	/// </summary>
	private static readonly int INPUT_INVALID = int.MinValue;
	
	/// <summary>
	/// container for all the keyboard and controller bindings
	/// </summary>
	private class ControllerInput
	{
		/// <summary>
		/// Countdown until the next auto-repeated direction press is let through; UpdateSingleInput
		/// zeroes it when no direction is held, so a fresh direction press fires at once.
		/// </summary>
		public float m_changeTimer = 0.0f; // used to account for immediate change in input speeds
		/// <summary>
		/// Interval loaded into m_changeTimer on each repeat; it starts at
		/// DIRECTION_BUTTON_CHANGE_TIME and shrinks by the multiplier down to the minimum.
		/// </summary>
		public float m_changeTime = 0.0f; // used to account for immediate change in input speeds
		/// <summary>
		/// Raw horizontal and vertical values from the last UpdateSingleInput call; keyboard slots
		/// give only -1, 0 or 1 on each axis.
		/// </summary>
		public Vector2 m_axes = Vector2.zero;
		/// <summary>
		/// Bits indexed by eInput, set for inputs held this frame.
		/// </summary>
		public BitMask m_input = new BitMask(0);
		/// <summary>
		/// Bits for inputs pressed this frame; direction bits are thinned by the repeat timer, so a
		/// held direction produces a series of presses.
		/// </summary>
		public BitMask m_inputDown = new BitMask(0);
		/// <summary>
		/// Bits for inputs held last frame and no longer held this frame.
		/// </summary>
		public BitMask m_inputUp = new BitMask(0);
		
		// binding information
		public ControllerBinding m_controllerBinding = null;
		public eController m_disabledController = eController.None; // controllers are disabled based on the number of controllers currently connected to the system
		/// <summary>
		/// True from StartBinding onward while UpdateBinding steps through the bind order.
		/// </summary>
		public bool m_binding = false;
		/// <summary>
		/// Index into INPUT_BIND_ORDER or INPUT_BIND_ORDER_KEYBOARD of the input currently being
		/// bound.
		/// </summary>
		public int m_bindStageId = 0;
		/// <summary>
		/// Input id held for the current stage; int.MinValue means none yet, and a different input
		/// while one is held cancels the hold.
		/// </summary>
		public int m_bindInputPressed = int.MinValue;
		/// <summary>
		/// Seconds the current input has been held; reaching BIND_TIME commits it to the binding.
		/// </summary>
		public float m_bindInputTime = 0.0f;
	}
	
	/// <summary>
	/// container for the bindings of each specific controller (per device)
	/// </summary>
	private class ControllerBinding
	{
		/// <summary>
		/// Together with m_controllerId this identifies the device a record belongs to: keyboards
		/// use the KEYBOARD_DEVICE_NAMES entries, gamepads the InControl device name.
		/// </summary>
		public string m_controllerName = null;
		/// <summary>
		/// Result of ToDeviceId: 0 to 3 for keyboards and the eController value for gamepads; every
		/// lookup compares the name as well as this id.
		/// </summary>
		public int m_controllerId = 0;
		/// <summary>
		/// One entry per eInput, all starting as INPUT_INVALID (int.MinValue), meaning unbound;
		/// keyboards store KeyCode values, gamepads store the InControl control index plus one,
		/// negated for the negative side of an axis.
		/// </summary>
		public int[] m_binding = Utils.CreateFilledArray((int)eInput.MaxInput, SystemInput.INPUT_INVALID);
	}
	
	/// <summary>
	/// mouse cursor
	/// </summary>
	[SerializeField] private GameObject m_prefabMouseCursor = null;
	/// <summary>
	/// mouse direction arrow
	/// </summary>
	[SerializeField] private GameObject m_prefabMouseDirectionIndicator = null;
	
	/// <summary>
	/// the zone within one of two radii that the cursor will be faded away
	/// </summary>
	[SerializeField] private MinMaxRange m_mouseDeadZone = new MinMaxRange(8.0f, 20.0f);
	
	/// <summary>
	/// radius where the arrow will fade out
	/// </summary>
	[SerializeField] private MinMaxRange m_mouseArrowFadeRadius = new MinMaxRange(8.0f, 20.0f);
	/// <summary>
	/// Speed factor given to the mouse direction at the inner dead-zone radius; it rises to 1 at
	/// the outer radius.
	/// </summary>
	[SerializeField] private float m_mouseMinRunSpeed = 0.2f;
	/// <summary>
	/// Seconds since the cursor last moved by a whole world unit or was refreshed; the cursor shows
	/// while this is below MOUSE_IDLE_TIME.
	/// </summary>
	[SerializeField] private float m_mouseIdleTime = 0.0f; // how long have we idle?
	/// <summary>
	/// Multiplier turning each frame's mouse axis reading into a screen-pixel move; at the default
	/// 20 an axis value of 0.5 moves the cursor 10 pixels.
	/// </summary>
	[SerializeField] private float m_mouseSensitivity = 20.0f;
	/// <summary>
	/// Width of the left and right screen-edge bands as a fraction of screen width, normalised
	/// through Utils.NormalizeScreenRatioTo1080X; inside a band the cursor counts as far from the
	/// player.
	/// </summary>
	[SerializeField] private float m_mouseEdgeScreenWidthMult = 0.015f;
	
	/// <summary>
	/// all user input combined
	/// </summary>
	private BitMask m_input = new BitMask(0);
	/// <summary>
	/// all user input down combined
	/// </summary>
	private BitMask m_inputDown = new BitMask(0);
	/// <summary>
	/// all user input up combined
	/// </summary>
	private BitMask m_inputUp = new BitMask(0);
	/// <summary>
	/// mask representing ignored controllers (duplicate players)
	/// </summary>
	private BitMask m_ignoredControllers = new BitMask();
	
	/// <summary>
	/// world position of the mouse on the first screen
	/// </summary>
	private Vector2 m_mousePosition = Vector2.zero;
	/// <summary>
	/// screen position of the mouse
	/// </summary>
	private Vector2 m_mousePositionRaw = Vector2.zero;
	
	/// <summary>
	/// if the mouse is far away from the player, get the direction
	/// </summary>
	private Vector2 m_mouseDirection = Vector2.zero;
	/// <summary>
	/// how far is the mouse away from the player
	/// </summary>
	private float m_mouseDistFromPlayer = 0.0f;
	/// <summary>
	/// is the mouse cursor active?
	/// </summary>
	private bool m_mouseCursorActive = false;
	/// <summary>
	/// mouse cursor instance
	/// </summary>
	private GameObject m_mouseCursor = null;
	/// <summary>
	/// mouse direction arrow instance
	/// </summary>
	private exSprite m_mouseDirectionIndicator = null;
	/// <summary>
	/// if we should force hide all mouse direction indicators
	/// </summary>
	private bool m_hideMouseDirectionIndicator = false;
	
	/// <summary>
	/// controller input status
	/// </summary>
	private ControllerInput[] m_playerInput = null;
	/// <summary>
	/// One entry per eController value, created in Start; m_playerInput entries are references to
	/// these same objects, so a player and its controller slot share one state.
	/// </summary>
	private ControllerInput[] m_controllerInput = null;
	
	// list of all controllers
	private List<ControllerBinding> m_controllerBindings = new List<ControllerBinding>();
	
	// share the keyboard amongst all players
	private bool m_sharedKeyboard = false;
	
	// system cameras for mouse input
	private Camera m_cameraGame = null;
	/// <summary>
	/// The menu camera converts the raw cursor into m_mousePosition; the game camera is only used
	/// for the direction from the mouse-controlled player. Each is searched for every frame until
	/// found.
	/// </summary>
	private Camera m_cameraMenu = null;
	
	// cached data
	private bool m_firstFrameAfterLoad = true;
	
	/// <summary>
	/// The only static query that tolerates a missing instance; the other queries read m_instance
	/// directly and expect Start to have run.
	/// </summary>
	public static bool GetMouseActive()
	{
		return (SystemInput.m_instance != null) ? (SystemInput.m_instance.m_mouseCursorActive) : (false);
	}
	
	/// <summary>
	/// Read by UpdateMouseInput each frame; while true the arrow is deactivated, but the direction
	/// used for movement is still computed.
	/// </summary>
	public static void SetMouseIndicatorHidden(bool hide)
	{
		if (Singleton<SystemInput>.HasInstance() == true)
		{
			SystemInput.m_instance.m_hideMouseDirectionIndicator = hide;
		}
	}
	
	/// <summary>
	/// Turning this on makes Update poll Keyboard2 to Keyboard4 as well, and makes GetKeyInput hand
	/// the default keys only to Keyboard1.
	/// </summary>
	public static void SetSharedKeyboard(bool sharedKeyboard)
	{
		if (Singleton<SystemInput>.HasInstance() == true)
		{
			SystemInput.m_instance.m_sharedKeyboard = sharedKeyboard;
		}
	}
	
	public static bool GetSharedKeyboard()
	{
		return (Singleton<SystemInput>.HasInstance() == true) ? (SystemInput.m_instance.m_sharedKeyboard) :(false);
	}
	
	/// <summary>
	/// Relies on Keyboard1 to Keyboard4 being consecutive eController values; the same range test
	/// is repeated in ToKeyboardDeviceId and ToDeviceId.
	/// </summary>
	public static bool IsKeyboard(eController controllerType)
	{
		return ((controllerType >= eController.Keyboard1) && (controllerType <= eController.Keyboard4));
	}
	
	/// <summary>
	/// Same consecutive-range test for Controller1 to Controller4, which chooses the gamepad paths
	/// elsewhere.
	/// </summary>
	public static bool IsController(eController controllerType)
	{
		return ((controllerType >= eController.Controller1) && (controllerType <= eController.Controller4));
	}
	
	/// <summary>
	/// A negative playerId skips the player check; otherwise the player must exist, be active and
	/// be assigned to the mouse. The rectangle must be in menu-camera world coordinates, like
	/// m_mousePosition.
	/// </summary>
	public static bool GetMouseOver(Rect rect, int playerId)
	{
		if (playerId >= 0)
		{
			PlayerData playerData = SystemPlayers.GetPlayer(playerId);
			if ((playerData == null) || (playerData.IsActive == false) || (playerData.ControllerId != eController.Mouse))
			{
				return (false);
			}
		}
		return (rect.Contains(SystemInput.m_instance.m_mousePosition));
	}
	
	/// <summary>
	/// Menu-camera world position, not screen pixels; it stays at zero until the menu camera has
	/// been found.
	/// </summary>
	public static Vector2 GetMousePos()
	{
		return (SystemInput.m_instance.m_mousePosition);
	}
	
	/// <summary>
	/// Combined across all slots updated this frame, so a press on any controller counts.
	/// </summary>
	public static bool InputDown(eInput input)
	{
		return (SystemInput.m_instance.m_inputDown.IsSet((int)input));
	}
	
	/// <summary>
	/// An out-of-range playerId falls back to the combined mask, so it sees every controller's
	/// presses.
	/// </summary>
	public static bool InputDown(eInput input, int playerId)
	{
		if (ExtentionMethods.IsIndexValid(SystemInput.m_instance.m_playerInput, playerId) == true)
		{
			return (SystemInput.m_instance.m_playerInput[playerId].m_inputDown.IsSet((int)input));
		}
		return (SystemInput.m_instance.m_inputDown.IsSet((int)input));
	}
	
	/// <summary>
	/// An out-of-range controller returns false here instead of falling back to the combined mask.
	/// </summary>
	public static bool InputDown(eInput input, eController controllerId)
	{
		if (ExtentionMethods.IsIndexValid(SystemInput.m_instance.m_controllerInput, (int)controllerId) == true)
		{
			return (SystemInput.m_instance.m_controllerInput[(int)controllerId].m_inputDown.IsSet((int)input));
		}
		return (false);
	}
	
	/// <summary>
	/// Tells whether a controller is trying to claim a player slot: Start or Action on that slot
	/// always counts, then a mouse click if allowed, then, with allowAnyButton, any keyboard key or
	/// any listed gamepad button.
	/// </summary>
	public static bool GetAssignmentInputDown(eController controllerId, bool allowMouse, bool allowAnyButton)
	{
		if ((InputDown(eInput.Start, controllerId) == true) || (InputDown(eInput.Action, controllerId) == true))
		{
			return (true);
		}
		
		// mouse clicks
		if ((controllerId == eController.Mouse) && (allowMouse == true) && (Constants.PLATFORM_OUYA == false))
		{
			if ((Input.GetMouseButtonDown(0) == true) || (Input.GetMouseButtonDown(1) == true) || (Input.GetMouseButtonDown(2) == true))
			{
				return (true);
			}
		}
		
		// keyboard button
		if (allowAnyButton == true)
		{
			if (IsKeyboard(controllerId) == true)
			{
				if (Input.anyKeyDown == true)
				{
					if (GetSharedKeyboard() == true)
					{
						// With a shared keyboard any key might belong to another player, so only
						// this slot's own Action or Alt press counts.
						return ((InputDown(eInput.Action, controllerId) == true) || (InputDown(eInput.Alt, controllerId) == true));
					}
					
					// any key pressed on keyboard
					for (int j = 0; j < KEYCODES_ARRAY.Length; j++)
					{
						// Enum.GetValues returns KeyCode values in ascending order, so the first
						// value at or above KEYCODE_MAX_VALID ends the scan and mouse and joystick
						// codes are never tested.
						if ((int)KEYCODES_ARRAY[j] >= KEYCODE_MAX_VALID)
						{
							break;
						}
						if (Input.GetKey(KEYCODES_ARRAY[j]) == true)
						{
							return (true);
						}
					}
				}
			}
			else
			{
				// any key pressed on controller
				int deviceId = ToInControlDeviceId(controllerId);
			 	// The eController value itself is the InControl device index; a slot with no
			 	// connected device is skipped.
			 	if (ExtentionMethods.IsIndexValid(InputManager.Devices, deviceId) == true)
				{
					InputDevice device = InputManager.Devices[deviceId]; // use each device individually
					for (int j = 0; j < INCONTROL_CODES_ARRAY.Length; j++)
					{
						int deviceIndex = (int)INCONTROL_CODES_ARRAY[j];
			 			// Each listed InputControlType is cast to an index into device.Controls;
			 			// indices past the array and empty entries are skipped.
			 			if (ExtentionMethods.IsIndexValid(device.Controls, deviceIndex) == true)
						{
							if (device.Controls[deviceIndex] == null)
							{
								continue;
							}
							if (device.Controls[deviceIndex].WasPressed == true)
							{
								return (true);
							}
						}
					}
				}
			}
		}
		return (false);
	}
	
	/// <summary>
	/// True for Start on any controller, and also for Escape unless PLATFORM_OUYA is set.
	/// </summary>
	public static bool GetShouldPause()
	{
		bool pauseKeys = SystemInput.InputDown(eInput.Start);
		if (Constants.PLATFORM_OUYA == false)
		{
			pauseKeys |= Input.GetKeyDown(KeyCode.Escape);
		}
		return (pauseKeys);
	}
	
	public static bool InputState(eInput input)
	{
		return (SystemInput.m_instance.m_input.IsSet((int)input));
	}
	
	public static bool InputState(eInput input, int playerId)
	{
		if (ExtentionMethods.IsIndexValid(SystemInput.m_instance.m_playerInput, playerId) == true)
		{
			return (SystemInput.m_instance.m_playerInput[playerId].m_input.IsSet((int)input));
		}
		return (SystemInput.m_instance.m_input.IsSet((int)input));
	}
	
	/// <summary>
	/// Unlike the controller overloads of InputDown and InputUp, an out-of-range controller falls
	/// back to the combined held mask here.
	/// </summary>
	public static bool InputState(eInput input, eController controllerId)
	{
		if (ExtentionMethods.IsIndexValid(SystemInput.m_instance.m_controllerInput, (int)controllerId) == true)
		{
			return (SystemInput.m_instance.m_controllerInput[(int)controllerId].m_input.IsSet((int)input));
		}
		return (SystemInput.m_instance.m_input.IsSet((int)input));
	}
	
	public static bool InputUp(eInput input)
	{
		return (SystemInput.m_instance.m_inputUp.IsSet((int)input));
	}
	
	public static bool InputUp(eInput input, int playerId)
	{
		if (ExtentionMethods.IsIndexValid(SystemInput.m_instance.m_playerInput, playerId) == true)
		{
			return (SystemInput.m_instance.m_playerInput[playerId].m_inputUp.IsSet((int)input));
		}
		return (SystemInput.m_instance.m_inputUp.IsSet((int)input));
	}
	
	public static bool InputUp(eInput input, eController controllerId)
	{
		if (ExtentionMethods.IsIndexValid(SystemInput.m_instance.m_controllerInput, (int)controllerId) == true)
		{
			return (SystemInput.m_instance.m_controllerInput[(int)controllerId].m_inputUp.IsSet((int)input));
		}
		return (false);
	}
	
	public static Vector2 InputAxes()
	{
		Debug.LogWarning("InputAxes Not implemented");
		return (Vector2.zero);
	}
	
	/// <summary>
	/// Returns the raw axes UpdateSingleInput stored for the player's slot; an invalid id logs an
	/// error and gives zero.
	/// </summary>
	public static Vector2 InputAxes(int playerId)
	{
		if (ExtentionMethods.IsIndexValid(SystemInput.m_instance.m_playerInput, playerId) == true)
		{
			return (SystemInput.m_instance.m_playerInput[playerId].m_axes);
		}
		Debug.LogError("InputAxes() called with invalid player Id");
		return (Vector2.zero);
	}
	
	public static Vector2 InputAxes(eController controllerId)
	{
		if (ExtentionMethods.IsIndexValid(SystemInput.m_instance.m_controllerInput, (int)controllerId) == true)
		{
			return (SystemInput.m_instance.m_controllerInput[(int)controllerId].m_axes);
		}
		return (Vector2.zero);
	}
	
	public void Vibrate(eController controller, float leftAmount, float rightAmount)
	{
	}
	
	/// <summary>
	/// Returns the slot's m_disabledController, or None for an out-of-range controller.
	/// </summary>
	public static eController GetDuplicateController(eController controller)
	{
		if (ExtentionMethods.IsIndexValid(SystemInput.m_instance.m_controllerInput, (int)controller) == true)
		{
			return (SystemInput.m_instance.m_controllerInput[(int)controller].m_disabledController);
		}
		return (eController.None);
	}
	
	void Awake()
	{
		// Static queries go through m_instance, so this must run before any of them.
		SetSingleton(); // SINGLETON ENFORCEMENT
		DontDestroyOnLoad(this); // called as a system from the preloader manager
	}
	
	/// <summary>
	/// Builds the slot arrays; until the first Update every player points at the shared
	/// NULL_CONTROLLER_INPUT, which never receives input from UpdateSingleInput.
	/// </summary>
	void Start()
	{
		SystemMain.RegisterSaveable(this);
		// InControl is set up here, before Update calls InputManager.Update or anything looks up
		// InputManager.Devices.
		InControl.InputManager.Setup();
		
		m_playerInput = new ControllerInput[SystemPlayers.GetMaxPlayers()];
		for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++)
		{
			m_playerInput[i] = SystemInput.NULL_CONTROLLER_INPUT;
		}
		
		// One slot for every eController value below MAX, covering keyboards, Mouse and gamepads
		// alike.
		m_controllerInput = new ControllerInput[(int)eController.MAX];
		for (int i = 0; i < (int)eController.MAX; i++)
		{
			m_controllerInput[i] = new ControllerInput();
		}
		
		ResetMouse();
	}
	
	/// <summary>
	/// Unregisters from SystemMain only when no shutdown is under way and SystemMain still exists.
	/// </summary>
	void OnDestroy()
	{
		if (SystemMain.GetShutdownInProgress() == true)
		{
			return;
		}
		if (Singleton<SystemMain>.HasInstance() == true)
		{
			SystemMain.UnregisterSaveable(this);
		}
	}
	
	/// <summary>
	/// Sets the flag that makes the next Update clear all press and release masks.
	/// </summary>
	void OnLevelLoad()
	{
		m_firstFrameAfterLoad = true;
	}
	
	public bool GetControllerHasBinding(eController controllerType)
	{
		return (GetControllerBinding(controllerType) != null);
	}
	
	/// <summary>
	/// Answers for the player's assigned controller; missing, inactive or unassigned players never
	/// need a binding.
	/// </summary>
	public bool GetControllerRequiresBinding(int playerId)
	{
		PlayerData playerData = SystemPlayers.GetPlayer(playerId);
		if ((playerData == null) || (playerData.IsActive == false) || (playerData.ControllerId == eController.None))
		{
			return (false);
		}
		return (GetControllerRequiresBinding(playerData.ControllerId));
	}
	
	/// <summary>
	/// Keyboard1 (device id 0) never needs a binding, while Keyboard2 to Keyboard4 need one until
	/// it exists. A gamepad needs one only if it is connected, has no known InControl profile and
	/// has no stored record; a disconnected slot reports false.
	/// </summary>
	public bool GetControllerRequiresBinding(eController controllerType)
	{
		// does not require a binding if known or is the default keyboard
		int deviceId = ToDeviceId(controllerType);
		if (IsKeyboard(controllerType) == true)
		{
			if (deviceId == 0)
			{
				return (false); // native keyboard always works
			}
		}
		else
		{
			if (ExtentionMethods.IsIndexValid(InputManager.Devices, deviceId) == false)
			{
				return (false);
			}
			if (InputManager.Devices[deviceId].IsKnown == true)
			{
				return (false);
			}
		}
		
		return (GetControllerBinding(controllerType) == null);
	}
	
	/// <summary>
	/// Drops every stored record and detaches all slots, then turns the shared keyboard off;
	/// without bindings Keyboard2 to Keyboard4 would read no keys anyway.
	/// </summary>
	public void ResetBindings()
	{
		// remove all bindings
		for (int i = 0; i < (int)eController.MAX; i++)
		{
			m_controllerInput[i].m_controllerBinding = null;
		}
		m_controllerBindings.Clear();
		
		// reset keyboard
		m_sharedKeyboard = false;
	}
	
	/// <summary>
	/// Removes the stored record for the player's device and detaches the player's entry as well.
	/// </summary>
	public void ResetBindings(int playerId)
	{
		PlayerData playerData = SystemPlayers.GetPlayer(playerId);
		if ((playerData == null) || (playerData.IsActive == false) || (playerData.ControllerId == eController.None))
		{
			return;
		}
		ResetBindings(playerData.ControllerId);
		
		// remove the assignment
		m_playerInput[playerId].m_controllerBinding = null;
	}
	
	/// <summary>
	/// Removes only records whose id and name both match the device now in the slot; Mouse and None
	/// map to INPUT_INVALID, so nothing is removed for them. A gamepad slot with no connected
	/// device keeps an empty name, so only records with an empty name match.
	/// </summary>
	public void ResetBindings(eController controllerType)
	{
		// remove all bindings for the assigned device
		int deviceId = INPUT_INVALID;
		string deviceName = string.Empty;
		if (IsKeyboard(controllerType) == true)
		{
			deviceId = ToKeyboardDeviceId(controllerType);
			deviceName = KEYBOARD_DEVICE_NAMES[deviceId];
		}
		else
		{
			deviceId = ToInControlDeviceId(controllerType);
			if (ExtentionMethods.IsIndexValid(InputManager.Devices, deviceId) == true)
			{
				deviceName = InputManager.Devices[deviceId].Name;
			}
		}
		
		// found a valid controller
		if (deviceId >= 0)
		{
			// reset (by device id and name)
			m_controllerInput[(int)controllerType].m_controllerBinding = null;
			m_controllerBindings.RemoveAll(delegate(ControllerBinding bindItem) { return ((bindItem.m_controllerId == deviceId) && (bindItem.m_controllerName == deviceName)); });
		}
	}
	
	public void StartBinding(int playerId)
	{
		PlayerData playerData = SystemPlayers.GetPlayer(playerId);
		if ((playerData == null) || (playerData.IsActive == false) || (playerData.ControllerId == eController.None))
		{
			return;
		}
		StartBinding(playerData.ControllerId);
	}
	
	/// <summary>
	/// Binding always starts from scratch: the device's records are removed, the slot's bind state
	/// goes back to stage 0, and a new ControllerBinding is added and attached. UpdateBinding must
	/// then be called every frame.
	/// </summary>
	public void StartBinding(eController controllerType)
	{
		// wipe the device bindings
		ResetBindings(controllerType);
		
		if (ExtentionMethods.IsIndexValid(m_controllerInput, (int)controllerType) == false)
		{
			return;
		}
		
		ControllerInput controllerInput = m_controllerInput[(int)controllerType];
		controllerInput.m_binding = true;
		controllerInput.m_bindStageId = 0;
		controllerInput.m_bindInputPressed = int.MinValue;
		controllerInput.m_bindInputTime = 0.0f;
		
		// assign it as the current controller
		ControllerBinding controllerBinding = null;
		
		int deviceId = INPUT_INVALID;
		string deviceName = string.Empty;
		
		// create/fetch the controller binding
		controllerBinding = GetControllerBinding(controllerType);
		if (controllerBinding == null)
		{
			deviceId = ToDeviceId(controllerType);
			controllerBinding = new ControllerBinding();
			controllerBinding.m_controllerId = deviceId;
			controllerBinding.m_controllerName = GetControllerName(controllerType);
			controllerInput.m_controllerBinding = controllerBinding;
			m_controllerBindings.Add(controllerBinding);
		}
		
		// shared keyboard bindings
		if ((IsKeyboard(controllerType) == true) && ((int)controllerType > (int)eController.Keyboard1)) // keyboard - 1 cannot be shared
		{
			// Binding any of Keyboard2 to Keyboard4 switches on the shared keyboard so Update
			// starts polling those slots; Keyboard1 alone never does.
			m_sharedKeyboard = true;
		}
	}
	
	/// <summary>
	/// Wrapper for a player; a missing, inactive or unassigned player returns false with empty text
	/// and zero ratio.
	/// </summary>
	public bool UpdateBinding(int playerId, bool narrow, out string buttonText, out float ratio)
	{
		buttonText = string.Empty;
		ratio = 0.0f;
		PlayerData playerData = SystemPlayers.GetPlayer(playerId);
		if ((playerData == null) || (playerData.IsActive == false) || (playerData.ControllerId == eController.None))
		{
			return (false);
		}
		return (UpdateBinding(playerData.ControllerId, narrow, out buttonText, out ratio));
	}
	
	/// <summary>
	/// Called once per frame while binding. Returns true while a stage is in progress; buttonText
	/// names the input to hold and ratio gives hold progress from 0 to 1. A stage is committed once
	/// one input has been held alone for BIND_TIME seconds.
	/// </summary>
	public bool UpdateBinding(eController controllerType, bool narrow, out string buttonText, out float ratio)
	{
		buttonText = string.Empty;
		ratio = 0.0f;
		if (ExtentionMethods.IsIndexValid(m_controllerInput, (int)controllerType) == false)
		{
			return (false);
		}
		
		ControllerInput controllerInput = m_controllerInput[(int)controllerType];
		
		buttonText = string.Empty;
		// Ratio for the early returns; it is recomputed and clamped after scanning.
		ratio = controllerInput.m_bindInputTime / SystemInput.BIND_TIME;
		if (controllerInput.m_binding == false)
		{
			return (false);
		}
		
		int[] controllerBinding = null;
		eInput[] controllerInputOrder = null;
		bool bindValid = false;
		bool bindKeyboard = IsKeyboard(controllerType);
		
		controllerBinding = controllerInput.m_controllerBinding.m_binding;
		controllerInputOrder = (bindKeyboard == true) ? (SystemInput.INPUT_BIND_ORDER_KEYBOARD) : (SystemInput.INPUT_BIND_ORDER);
		
		// Once every stage is filled, the stage index equals the order's length and later calls
		// stop here.
		if (controllerInput.m_bindStageId >= controllerInputOrder.Length)
		{
			return (false);
		}
		
		// grab any new keypresses
		if (bindKeyboard == true)
		{
			// Every held key below KEYCODE_MAX_VALID is examined in KeyCode order and Escape is
			// ignored. The first accepted key is remembered, and any other held key then fails
			// UpdateBindingInput, so holding two keys at once cancels the hold.
			if (Input.anyKey == true)
			{
				// any key pressed on keyboard
				for (int j = 0; j < KEYCODES_ARRAY.Length; j++)
				{
					int inputId = (int)KEYCODES_ARRAY[j];
					if (inputId >= KEYCODE_MAX_VALID)
					{
						break;
					}
					if (Input.GetKey(KEYCODES_ARRAY[j]) == false)
					{
						continue;
					}
					
					// any key that is pressed and not in the invalid list
					if (inputId != (int)KeyCode.Escape)
					{
						// Keys already bound by another keyboard slot are refused, so slots
						// sharing one physical keyboard never read the same key.
						bool invalid = false;
						
						// validate against exising banned codes
						for (int k = (int)eController.Keyboard1; k <= (int)eController.Keyboard4; k++)
						{
							if (k == (int)controllerType)
							{
								continue;
							}
							
							ControllerBinding keyboardBinding = m_controllerInput[k].m_controllerBinding;
							if (keyboardBinding != null)
							{
								for (int l = 0; (l < keyboardBinding.m_binding.Length) && !invalid; l++)
								{
									invalid |= (keyboardBinding.m_binding[l] == inputId);
								}
							}
						}
						
						// validate against invalid codes
						if (invalid == false)
						{
							// cannot use arrows if there is no native keyboard (block nav)
							if ((controllerType != eController.Keyboard1) && (GetControllerHasBinding(eController.Keyboard1) == false))
							{
								// While Keyboard1 has no binding it reads the arrows, Space, X, Z
								// and Return by default through GetKeyInput, so other keyboards
								// may not claim them.
								invalid |= ((KEYCODES_ARRAY[j] == KeyCode.RightArrow) || (KEYCODES_ARRAY[j] == KeyCode.LeftArrow) || (KEYCODES_ARRAY[j] == KeyCode.UpArrow) || (KEYCODES_ARRAY[j] == KeyCode.DownArrow) || (KEYCODES_ARRAY[j] == KeyCode.Space) || (KEYCODES_ARRAY[j] == KeyCode.X) || (KEYCODES_ARRAY[j] == KeyCode.Z) || (KEYCODES_ARRAY[j] == KeyCode.Return));
							}
						}
						
						if (invalid == false)
						{
							bindValid = UpdateBindingInput(inputId, ref controllerBinding, ref controllerInput);
						}
						
						// When the first non-Escape key is refused, bindValid is still false, so
						// the scan stops there as well.
						if (bindValid == false)
						{
							break;
						}
					}
				}
			}
		}
		else
		{
			// The gamepad scan needs the slot's InControl device to be connected.
			int deviceId = ToInControlDeviceId(controllerType);
			if (ExtentionMethods.IsIndexValid(InputManager.Devices, deviceId) == false)
			{
				return (false);
			}
			InputDevice device = InputManager.Devices[deviceId];
			
			// check all possible inputs
			for (int j = 0; j < 72; j++)
			{
				// Checks the first 72 control indices and takes the first whose value is beyond
				// ±0.65. Example: control 5 at -0.8 is stored as -6 and at 0.8 as 6; GetInputBind
				// and GetInputBindAxis undo the offset.
				int deviceIndex = j;
				if (ExtentionMethods.IsIndexValid(device.Controls, deviceIndex) == true)
				{
					float value = device.GetControl((InputControlType)deviceIndex).Value;
					if ((value > 0.65f) || (value < -0.65f))
					{
						// offset by one, as 0 means unassigned
						deviceIndex++;
						
						// make negative if an axis
						if (value < 0.0f)
						{
							deviceIndex = -deviceIndex;
						}
						
						// update the bindings
						bindValid = UpdateBindingInput(deviceIndex, ref controllerBinding, ref controllerInput); // controller uses absolute input id
						// Only the lowest-indexed control past the threshold is considered each
						// frame.
						break;
					}
				}
			}
		}
		
		// update the return value
		ratio = Mathf.Clamp01(controllerInput.m_bindInputTime / SystemInput.BIND_TIME);
		if (narrow == true)
		{
			// The prompt names the input for the current stage; stage 0 of either order is
			// eInput.Left, so the entry at Left's numeric position is shown.
			buttonText = "Hold\n" + INPUT_BIND_STRINGS_NARROW[(int)controllerInputOrder[controllerInput.m_bindStageId]];
		}
		else
		{
			buttonText = "Hold " + INPUT_BIND_STRINGS[(int)controllerInputOrder[controllerInput.m_bindStageId]];
		}
		
		// current bind is valid
		if (bindValid == true)
		{
			// Hold time only grows on frames where the same single input passed; at 60 frames per
			// second about 30 frames reach BIND_TIME.
			controllerInput.m_bindInputTime += Time.deltaTime;
			if (controllerInput.m_bindInputTime >= SystemInput.BIND_TIME)
			{
				// assign the bind
				controllerBinding[(int)controllerInputOrder[controllerInput.m_bindStageId]] = controllerInput.m_bindInputPressed;
				
				// check to see if done
				if (controllerInput.m_bindStageId < controllerInputOrder.Length)
				{
					// The pressed id and timer are not cleared here. If the same input is still
					// held next frame, UpdateBindingInput finds it already in the array and
					// refuses it, and the else branch resets both, so the next stage starts from
					// zero.
					controllerInput.m_bindStageId++;
				}
				else
				{
					// still bound
					controllerInput.m_binding = false;
					
					return (false);
				}
			}
		}
		else
		{
			// hold seemed cancelled, reset state
			controllerInput.m_bindInputTime = 0.0f;
			// int.MinValue lets UpdateBindingInput accept any new input next frame.
			controllerInput.m_bindInputPressed = int.MinValue;
		}
		// True means binding is still in progress and the prompt should stay on screen.
		return (true);
	}
	
	/// <summary>
	/// Accepts inputId only if this device's binding does not already use it, it matches the input
	/// already being held (or none is held), and it is not the numeric value of KeyCode.Escape. On
	/// success the id is remembered, so later frames must repeat it.
	/// </summary>
	private bool UpdateBindingInput(int inputId, ref int[] controllerBinding, ref ControllerInput controllerInput)
	{
		// check to see if the binding is a duplicate
		bool binded = false;
		for (int k = 0; k < controllerBinding.Length; k++)
		{
			if (controllerBinding[k] == inputId)
			{
				binded = true;
				break;
			}
		}
		
		// must be a valid bind
		if ((binded == true) || ((controllerInput.m_bindInputPressed != int.MinValue) && (controllerInput.m_bindInputPressed != inputId)) || (inputId == (int)KeyCode.Escape))
		{
			return (false);
		}
		
		// no current button or button same, keep bind chain alive
		controllerInput.m_bindInputPressed = inputId;
		return (true);
	}
	
	/// <summary>
	/// Writes one binding directly, creating and registering a record for the player's device when
	/// none exists and attaching the new record to the player's entry.
	/// </summary>
	private void BindInput(int playerId, eInput input, int button)
	{
		PlayerData playerData = SystemPlayers.GetPlayer(playerId);
		if ((playerData == null) || (playerData.IsActive == false) || (playerData.ControllerId == eController.None))
		{
			return;
		}
		
		ControllerBinding controllerBinding = GetControllerBinding(playerData.ControllerId);
		if (controllerBinding == null)
		{
			controllerBinding = new ControllerBinding();
			controllerBinding.m_controllerId = ToDeviceId(playerData.ControllerId);
			controllerBinding.m_controllerName = GetControllerName(playerData.ControllerId);
			m_playerInput[playerId].m_controllerBinding = controllerBinding;
			m_controllerBindings.Add(controllerBinding);
		}
		controllerBinding.m_binding[(int)input] = button;
	}
	
	/// <summary>
	/// Relinks slots to records after loading: each slot gets the record matching its current
	/// device id and name, or null. A gamepad that is unplugged at this point gets null.
	/// </summary>
	private void AssignControllerInputBindings()
	{
		// assign the bound controllers to the input devices
		for (int i = 0; i < (int)eController.MAX; i++)
		{
			m_controllerInput[i].m_controllerBinding = null;
			
			eController controllerType = (eController)i;
			
			ControllerBinding controllerBinding = GetControllerBinding((eController)i);
			if (controllerBinding != null)
			{
				m_controllerInput[i].m_controllerBinding = controllerBinding;
			}
		}
	}
	
	/// <summary>
	/// Keyboards use the fixed names from KEYBOARD_DEVICE_NAMES, gamepads the connected InControl
	/// device name; an unconnected gamepad and any other controller give an empty string.
	/// </summary>
	private string GetControllerName(eController controllerType)
	{
		int deviceId = ToDeviceId(controllerType);
		if (IsKeyboard(controllerType) == true)
		{
			return (SystemInput.KEYBOARD_DEVICE_NAMES[deviceId]);
		}
		else
		{
			if (ExtentionMethods.IsIndexValid(InputManager.Devices, deviceId) == true)
			{
				return (InputManager.Devices[deviceId].Name);
			}
		}
		return (string.Empty);
	}
	
	/// <summary>
	/// Finds the stored record for the device currently in a slot. Because id and name must both
	/// match, a different gamepad model in the same position does not pick up another device's
	/// mapping.
	/// </summary>
	private ControllerBinding GetControllerBinding(eController controllerType)
	{
		// find a controller binding from controller number AND name
		int deviceId = ToDeviceId(controllerType);
		if (deviceId == INPUT_INVALID)
		{
			return (null);
		}
		string deviceName = string.Empty;
		if (IsKeyboard(controllerType) == true)
		{
			deviceName = SystemInput.KEYBOARD_DEVICE_NAMES[deviceId];
		}
		else
		{
			// For gamepads the InControl index is recomputed, which equals ToDeviceId's result; an
			// unconnected slot returns null.
			deviceId = ToInControlDeviceId(controllerType);
			if (ExtentionMethods.IsIndexValid(InputManager.Devices, deviceId) == true)
			{
				deviceName = InputManager.Devices[deviceId].Name;
			}
			else
			{
				return (null);
			}
		}
		
		ControllerBinding controllerBound = m_controllerBindings.Find(delegate(ControllerBinding bindItem) { return ((bindItem.m_controllerId == deviceId) && (bindItem.m_controllerName == deviceName)); });
		return (controllerBound);
	}
	
	/// <summary>
	/// A slot counts as bound for an input only if it has a record and that entry is not
	/// int.MinValue.
	/// </summary>
	private bool IsInputBound(ControllerInput controllerInput, eInput input)
	{
		return ((controllerInput.m_controllerBinding != null) && (controllerInput.m_controllerBinding.m_binding[(int)input] != int.MinValue));
	}
	
	private InputControl GetInputBind(InputDevice device, ControllerInput controllerInput, eInput input)
	{
		// Subtracting one undoes the +1 offset UpdateBinding stores.
		return (device.GetControl((InputControlType)(controllerInput.m_controllerBinding.m_binding[(int)input] - 1)));
	}
	
	private KeyCode GetInputKeyBind(ControllerInput controllerInput, eInput input)
	{
		// Keyboard records hold KeyCode values unchanged.
		return ((KeyCode)controllerInput.m_controllerBinding.m_binding[(int)input]);
	}
	
	/// <summary>
	/// Reads a bound direction as 0 to 1: a positive entry uses only the positive part of the
	/// control, a negative entry only the negative part made positive. Bound -6 with control 5 at
	/// -0.7 gives 0.7; at +0.4 it gives 0.
	/// </summary>
	private float GetInputBindAxis(InputDevice device, ControllerInput controllerInput, eInput input)
	{
		// bound key
		int inputId = controllerInput.m_controllerBinding.m_binding[(int)input];
		InputControl inputControl = device.GetControl((InputControlType)((int)Mathf.Abs(inputId) - 1));
		if (inputControl)
		{
			return (Mathf.Abs((inputId >= 0) ? (Mathf.Clamp(inputControl.Value, 0.0f, 1.0f)) : (Mathf.Clamp(inputControl.Value, -1.0f, 0.0f))));
		}
		return (0.0f);
	}
	
	/// <summary>
	/// Runs a software cursor: the hardware cursor is locked and hidden, mouse deltas move a raw
	/// screen position, and the menu camera turns it into m_mousePosition. For a mouse-controlled
	/// player an aim direction relative to that player is also worked out. m_mouseIdleTime then
	/// decides whether the cursor shows and whether Update polls the Mouse slot.
	/// </summary>
	private void UpdateMouseInput()
	{
		// Cleared first, so an early return for a missing menu camera leaves the cursor inactive
		// this frame.
		m_mouseCursorActive = false;
		if ((Screen.lockCursor == false) && (Application.isEditor == false))
		{
			Screen.lockCursor = true;
			Screen.showCursor = false;
		}
		
		// update raw position, capped at the screen size
		m_mousePositionRaw.x += Input.GetAxis(SystemInput.STR_MOUSEAXISX) * m_mouseSensitivity;
		m_mousePositionRaw.y += Input.GetAxis(SystemInput.STR_MOUSEAXISY) * m_mouseSensitivity;
		// Clamped to 0..Screen.width and 0..Screen.height so the cursor cannot leave the screen
		// however far the mouse moves.
		m_mousePositionRaw.x = Mathf.Clamp(m_mousePositionRaw.x, 0, Screen.width);
		m_mousePositionRaw.y = Mathf.Clamp(m_mousePositionRaw.y, 0, Screen.height);
		
		// find main cameras if we don't have them already
		if (m_cameraGame == null)
		{
			// FindObjectOfType is repeated only while the camera reference is still null.
			CameraMain mainCamera = FindObjectOfType(typeof(CameraMain)) as CameraMain;
			if (mainCamera != null)
			{
				m_cameraGame = mainCamera.camera;
			}
		}
		if (m_cameraMenu == null)
		{
			MenuCamera mainCamera = FindObjectOfType(typeof(MenuCamera)) as MenuCamera;
			if (mainCamera != null)
			{
				m_cameraMenu = mainCamera.camera;
			}
		}
		
		// cannot calculate mouse position, menu camera not found
		if (m_cameraMenu == null)
		{
			return;
		}
		
		// update true position, with translated coordinates
		Vector2 mousePositionLast = m_mousePosition;
		m_mousePosition = m_cameraMenu.ScreenToWorldPoint(m_mousePositionRaw);
		
		// Only a change in the whole-number part resets the idle timer, so x moving from 3.2 to
		// 3.9 leaves the timer running.
		if ((int)(mousePositionLast.x) != (int)(m_mousePosition.x)) { m_mouseIdleTime = 0.0f; }
		if ((int)(mousePositionLast.y) != (int)(m_mousePosition.y)) { m_mouseIdleTime = 0.0f; }
		
		// cursor detached from mouse
		PlayerData mouseData = SystemPlayers.GetPlayerWithController(eController.Mouse);
		// The aim direction is computed only when a player is assigned to the mouse, has a
		// GameObject, and the game camera is known.
		if ((mouseData != null) && (mouseData.GameObject != null) && (m_cameraGame != null))
		{
			// is mouse visible?
			if ((SystemTime.Paused == false))
			{
				Player playerComponent = mouseData.GameObject.GetComponent<Player>();
				// The aim origin is raised by the y of GetAttackSpawnNode(-1), so the direction
				// and arrow start there rather than at the player's transform.
				Vector2 directionOffset = new Vector2(0,  playerComponent.GetAttackSpawnNode(-1).y);
				m_mouseDirection = (Vector2)m_cameraGame.ScreenToWorldPoint(m_mousePositionRaw) - ((Vector2)mouseData.GameObject.transform.position + directionOffset);
				// The value Utils.NormalizeMag returns is kept as the distance to the player, and
				// m_mouseDirection serves as the direction.
				m_mouseDistFromPlayer = Utils.NormalizeMag(ref m_mouseDirection);
				float edgeWidth = Screen.width * Utils.NormalizeScreenRatioTo1080X(m_cameraMenu, m_mouseEdgeScreenWidthMult);
				// Inside the left or right edge band the distance is forced to 100, far beyond the
				// default radii of 8 and 20, so pushing the cursor to the edge keeps the player
				// moving.
				if ((m_mousePositionRaw.x <= edgeWidth) || (m_mousePositionRaw.x >= (Screen.width - edgeWidth)))
				{
					m_mouseDistFromPlayer = 100.0f;
				}
				
				// dead zone
				if (m_mouseDistFromPlayer < m_mouseDeadZone.m_min)
				{
					// Inside the dead zone the player gets no movement; beyond it the direction is
					// scaled from m_mouseMinRunSpeed up to 1 across the dead-zone radii.
					m_mouseDirection = Vector2.zero;
				}
				else
				{
					// mouse movement scales from a min speed at min to full at max
					m_mouseDirection *= Utils.Interpolate(m_mouseMinRunSpeed, 1.0f, m_mouseDeadZone.m_min, m_mouseDeadZone.Max, m_mouseDistFromPlayer);
				}
				
				// update the direction arrow
				if (m_prefabMouseDirectionIndicator != null)
				{
					// Forced hiding leaves the movement direction alone. Closer than the arrow
					// fade radius, the arrow hides and the direction is zeroed too, so that radius
					// also acts as a dead zone. Otherwise the arrow is shown.
					if (m_hideMouseDirectionIndicator == true)
					{
						// force hide
						if (m_mouseDirectionIndicator != null)
						{
							m_mouseDirectionIndicator.gameObject.SetActive(false);
						}
					}
					else if (m_mouseDistFromPlayer < m_mouseArrowFadeRadius.m_min)
					{
						// hide arrow
						m_mouseDirection = Vector2.zero;
						if (m_mouseDirectionIndicator != null)
						{
							m_mouseDirectionIndicator.gameObject.SetActive(false);
						}
					}
					else
					{
						if ((m_mouseDirectionIndicator == null) && (m_prefabMouseDirectionIndicator != null))
						{
							// The arrow is spawned once through the pool, then reused and toggled.
							m_mouseDirectionIndicator = ExtentionsMethodsPool.Spawn(m_prefabMouseDirectionIndicator).GetComponent<exSprite>();
						}
						if (m_mouseDirectionIndicator != null)
						{
							// show parented to the player and moved by mouse
							m_mouseDirectionIndicator.gameObject.SetActive(true);
							// Placed at the aim origin with z 0, turned toward the aim direction,
							// and faded in across the arrow fade radii.
							m_mouseDirectionIndicator.transform.position = ((Vector2)mouseData.GameObject.transform.position + directionOffset).WithZ(0.0f);
							m_mouseDirectionIndicator.transform.rotation = m_mouseDirection.GetDirectionRotation();
							m_mouseDirectionIndicator.color = m_mouseDirectionIndicator.color.WithAlpha(Utils.Interpolate(0.0f, 1.0f, m_mouseArrowFadeRadius.m_min, m_mouseArrowFadeRadius.Max, m_mouseDistFromPlayer));
						}
					}
				}
				
				// mouse is visible
				m_mouseIdleTime = 0.0f;
				
				// keepin ya
				if (Screen.lockCursor == false)
				{
					// The idle timer is reset on every unpaused frame just above, so a
					// mouse-controlled player keeps the cursor active the whole time; the lock is
					// also restored if it was released.
					Screen.lockCursor = true;
					Screen.showCursor = false;
				}
			}
			else
			{
				// paused!
				m_mouseDirection.Set(0, 0);
				
				// pause idle
				m_mouseIdleTime += Time.deltaTime;
			}
		}
		else
		{
			// no playerless menu active, cursor means nothing to anything (player specific)
			m_mouseDirection.Set(0, 0);
			
			// always idle
			m_mouseIdleTime += Time.deltaTime;
		}
		
		// The cursor shows while idle time is under 1.5 seconds; ResetMouse sets it to exactly
		// 1.5, so the cursor starts hidden.
		m_mouseCursorActive = (m_mouseIdleTime < SystemInput.MOUSE_IDLE_TIME);
		
		// still been used recently? show it
		if (m_mouseCursorActive == true)
		{
			// create the demand cursor
			if ((m_mouseCursor == null) && (m_prefabMouseCursor != null))
			{
				// Spawned lazily through the pool at the current position.
				m_mouseCursor = ExtentionsMethodsPool.Spawn(m_prefabMouseCursor, m_mousePosition, Quaternion.identity);
			}
			
			// snap the mouse cursor to the proper world position, always facing the camera, over the UI (-2)
			if (m_mouseCursor != null)
			{
				m_mouseCursor.transform.position = m_mousePosition.WithZ(-2.0f);
			}
		}
		
		// update visibilities
		if (m_mouseCursor != null)
		{
			m_mouseCursor.SetActive(m_mouseCursorActive);
		}
		
		// reset timer each time someone uses the mouse (or clicks)
		if ((m_mouseCursorActive == false) && (Input.GetMouseButtonDown(0) == true))
		{
			// A left click while hidden resets idle time, so the cursor comes back on the next
			// frame, not this one.
			m_mouseIdleTime = 0.0f;
		}
	}
	
	/// <summary>
	/// Centres the raw cursor and sets idle time to the limit, so nothing shows until the cursor
	/// moves.
	/// </summary>
	private void ResetMouse()
	{
		if (m_mouseCursor != null)
		{
			m_mouseCursor.SetActive(false);
		}
		m_mousePositionRaw.Set(Screen.width * 0.5f, Screen.height * 0.5f);
		m_mousePosition.Set(0.0f, 0.0f);
		m_mouseDirection.Set(0.0f, 0.0f);
		m_mouseDistFromPlayer = 0.0f;
		m_mouseIdleTime = SystemInput.MOUSE_IDLE_TIME;
	}
	
	/// <summary>
	/// Order matters: InControl updates first, and the mouse comes before the slots because the
	/// Mouse slot reads m_mouseCursorActive and m_mouseDirection. The combined masks are cleared
	/// before the slots OR into them, and players are mapped last.
	/// </summary>
	void Update()
	{
		InputManager.Update();
		
		if (Constants.PLATFORM_OUYA == false)
		{
			UpdateMouseInput();
		}
		
		m_input.Clear();
		m_inputDown.Clear();
		m_inputUp.Clear();
		
		// The slot type follows the eController value: the keyboard range, then Mouse, and every
		// other slot is a gamepad whose device index equals the slot index.
		for (int i = 0; i < (int)eController.MAX; i++)
		{
			eController j = (eController)i;
			ControllerInput cInput = m_controllerInput[i];
			
			// update the keyboard input handler
			if (IsKeyboard((eController)i) == true)
			{
				if (Constants.PLATFORM_OUYA == false)
				{
					// Keyboard2 to Keyboard4 are only polled when the keyboard is shared.
					if ((j == eController.Keyboard1) || (m_sharedKeyboard == true))
					{
						// Escape counts as Alt for every keyboard slot polled this frame, Start is
						// always false, and each axis is a difference of two keys, so Left and
						// Right together give 0.
						UpdateSingleInput(ref cInput,
							GetKeyInput(cInput, j, eInput.Action, KeyCode.X, KeyCode.Space, KeyCode.Return),
							Input.GetKey(KeyCode.Escape) || GetKeyInput(cInput, j, eInput.Alt, KeyCode.Z),
							false,
							GetKeyInputDown(cInput, j, eInput.Action, KeyCode.X, KeyCode.Space, KeyCode.Return),
							Input.GetKeyDown(KeyCode.Escape) || GetKeyInputDown(cInput, j, eInput.Alt, KeyCode.Z),
							false,
							(GetKeyInput(cInput, j, eInput.Right, KeyCode.RightArrow) ? (1) : (0)) - (GetKeyInput(cInput, j, eInput.Left, KeyCode.LeftArrow) ? (1) : (0)),
							(GetKeyInput(cInput, j, eInput.Up, KeyCode.UpArrow) ? (1) : (0)) - (GetKeyInput(cInput, j, eInput.Down, KeyCode.DownArrow) ? (1) : (0)));
					}
				}
			}
			// update the mouse cursor handler
			else if (i == (int)eController.Mouse)
			{
				// The left, right and middle buttons map to Action, Alt and Start, and the axes
				// come from m_mouseDirection.
				if ((Constants.PLATFORM_OUYA == false) && (m_mouseCursorActive == true))
				{
					UpdateSingleInput(ref cInput,
						Input.GetMouseButton(0),
						Input.GetMouseButton(1),
						Input.GetMouseButton(2),
						Input.GetMouseButtonDown(0),
						Input.GetMouseButtonDown(1),
						Input.GetMouseButtonDown(2),
						m_mouseDirection.x,
						m_mouseDirection.y);
				}
			}
			// assume controller
			else
			{
				// Slots whose bit is set in m_ignoredControllers are not polled.
				if (m_ignoredControllers.IsSet(i) == true)
				{
					continue; // disabled global control
				}
				
				int deviceId = i;
				if (ExtentionMethods.IsIndexValid(InputManager.Devices, deviceId) == true)
				{
					// poll controller status
					InputDevice device = InputManager.Devices[deviceId];
					if (device != null)
					{
						// Start comes from a bound Start if there is one, otherwise from the
						// device's own Start control if it exists, otherwise from Action4.
						bool action = device.Action4.IsPressed; // start button
						if (IsInputBound(cInput, eInput.Start) == true) // remapped start
						{
							action = GetInputBind(device, cInput, eInput.Start).IsPressed;
						}
						else if (device.GetControl(InputControlType.Start).IsNull == false) // fallback for a "start" button
						{
							action = (device.GetControl(InputControlType.Start).IsPressed == true);
						}
						bool actionDown = device.Action4.WasPressed; // start button
						if (IsInputBound(cInput, eInput.Start) == true) // remapped start
						{
							actionDown = GetInputBind(device, cInput, eInput.Start).WasPressed;
						}
						else if (device.GetControl(InputControlType.Start).IsNull == false) // fallback for a "start" button
						{
							actionDown = (device.GetControl(InputControlType.Start).WasPressed == true);
						}
						
						// hold all button to request syncing (unbound, unknown devices)
						if ((device.IsKnown == false) && (IsInputBound(cInput, eInput.Start) == false))
						{
							// An unknown, unbound device treats any of its first 72 controls as
							// Start; the loop stops at the first held control, so the result is
							// true when any of them is held.
							for (int mapIdx = 0; mapIdx < 72; mapIdx++)
							{
								int inputIdx = mapIdx;
								if (ExtentionMethods.IsIndexValid(device.Controls, inputIdx) == true)
								{
									if (device.Controls[inputIdx] == null)
									{
										continue;
									}
									action = device.Controls[inputIdx].IsPressed;
									actionDown = device.Controls[inputIdx].WasPressed;
									
									if (action == true)
									{
										break;
									}
								}
							}
						}
						
						Vector2 axis = device.Direction;
						// Bound directions replace device.Direction only when all four are bound;
						// each reads 0 to 1, so each difference lies in -1..1 before the dead zone
						// is applied.
						if ((IsInputBound(cInput, eInput.Left) == true) && (IsInputBound(cInput, eInput.Right) == true) && (IsInputBound(cInput, eInput.Up) == true) && (IsInputBound(cInput, eInput.Down) == true))
						{
							// bound arrows are either zero or one (using strings)
							axis.Set(GetInputBindAxis(device, cInput, eInput.Right) - GetInputBindAxis(device, cInput, eInput.Left),
									GetInputBindAxis(device, cInput, eInput.Up) - GetInputBindAxis(device, cInput, eInput.Down));
							// The dead-zone remap is applied only to bound directions;
							// device.Direction is used as InControl reports it.
							axis = AdjustForDeadZone(axis);
						}
						
						// Action and Alt use bound controls when present, otherwise Action1 and
						// Action2.
						UpdateSingleInput(ref cInput,
							((IsInputBound(cInput, eInput.Action) == true) ? (GetInputBind(device, cInput, eInput.Action)) : (device.Action1)).IsPressed,
							((IsInputBound(cInput, eInput.Alt) == true) ? (GetInputBind(device, cInput, eInput.Alt)) : (device.Action2)).IsPressed,
							action,
							((IsInputBound(cInput, eInput.Action) == true) ? (GetInputBind(device, cInput, eInput.Action)) : (device.Action1)).WasPressed,
							((IsInputBound(cInput, eInput.Alt) == true) ? (GetInputBind(device, cInput, eInput.Alt)) : (device.Action2)).WasPressed,
							actionDown,
							axis.x,
							axis.y);
					}
				}
			}
		}
		
		// assign player input - from controller input
		for (int i = 0; i < SystemPlayers.GetMaxPlayers(); i++)
		{
			// Players are mapped by reference, so two players given the same controller share one
			// slot and its masks.
			PlayerData playerData = SystemPlayers.GetPlayer(i);
			if (playerData != null)
			{
				if (playerData.IsActive == true)
				{
					if (playerData.ControllerId != eController.None)
					{
						m_playerInput[i] = m_controllerInput[(int)playerData.ControllerId];
					}
					else
					{
						// invalid configuration
						m_playerInput[i] = SystemInput.NULL_CONTROLLER_INPUT;
					}
				}
				else
				{
					// inactive player has no input, even if controller is assigned
					m_playerInput[i] = SystemInput.NULL_CONTROLLER_INPUT;
				}
			}
			else
			{
				// assume player is empty
				m_playerInput[i] = SystemInput.NULL_CONTROLLER_INPUT;
			}
			// fix bad assignment so we don't just go anywhere when input assingment happens
			if (m_firstFrameAfterLoad == true)
			{
				// Player entries are the controller slots themselves or the shared null input, so
				// this also empties those slots' press and release masks for this frame.
				m_playerInput[i].m_inputDown.Clear();
				m_playerInput[i].m_inputUp.Clear();
			}
		}
		// reset bad assignment
		if (m_firstFrameAfterLoad == true)
		{
			// The combined masks are cleared as well, so the first frame after a load reports no
			// presses or releases anywhere.
			m_inputDown.Clear();
			m_inputUp.Clear();
		}
		
		// reset bad assignment
		m_firstFrameAfterLoad = false;
	}
	
	/// <summary>
	/// Refreshes one slot from raw readings and ORs the result into the combined masks. Example:
	/// Action held last frame and released now; m_inputUp starts as the old held mask with the
	/// Action bit, the new held mask lacks it, so the bit survives the final mask-out as a release.
	/// </summary>
	private void UpdateSingleInput(ref ControllerInput input, bool action, bool back, bool start, bool actionDown, bool backDown, bool startDown, float inputX, float inputY)
	{
		// store up
		input.m_inputUp.Value = input.m_input.Value;
		
		// reset down
		input.m_inputDown.Clear();
		// The up mask has to be copied from the old held mask before this clear, or releases could
		// not be detected.
		input.m_input.Clear();
		
		// update button status
		if (actionDown == true) { input.m_inputDown.SetAt((int)eInput.Action); }
		if (backDown == true) { input.m_inputDown.SetAt((int)eInput.Alt); }
		if (startDown == true) { input.m_inputDown.SetAt((int)eInput.Start); }
		if (action == true) { input.m_input.SetAt((int)eInput.Action); }
		if (back == true) { input.m_input.SetAt((int)eInput.Alt); }
		if (start == true) { input.m_input.SetAt((int)eInput.Start); }
		
		// set axes
		input.m_axes.Set(inputX, inputY);
		
		// update direction status
		if (inputX < -0.5f) { input.m_inputDown.SetAt((int)eInput.Left); input.m_input.SetAt((int)eInput.Left); }
		// Directions use a 0.5 threshold and set both held and pressed bits; the repeat timer
		// below then thins out the pressed bits.
		if (inputX > 0.5f) { input.m_inputDown.SetAt((int)eInput.Right); input.m_input.SetAt((int)eInput.Right); }
		if (inputY > 0.5f) { input.m_inputDown.SetAt((int)eInput.Up); input.m_input.SetAt((int)eInput.Up); }
		if (inputY < -0.5f) { input.m_inputDown.SetAt((int)eInput.Down); input.m_input.SetAt((int)eInput.Down); }
		
		// detune axis
		if ((input.m_inputDown.IsSet((int)eInput.Left) == false) &&
			(input.m_inputDown.IsSet((int)eInput.Right) == false) &&
			(input.m_inputDown.IsSet((int)eInput.Up) == false) &&
			(input.m_inputDown.IsSet((int)eInput.Down) == false))
		{
			// With no direction, the timer is zeroed so the next direction fires immediately and
			// the interval goes back to 0.2s.
			input.m_changeTimer = 0.0f;
			input.m_changeTime = SystemInput.DIRECTION_BUTTON_CHANGE_TIME;
		}
		else
		{
			// While a direction is held the timer counts down; on expiry the press goes through
			// and the next interval shrinks, otherwise all four direction presses are removed. At
			// 60 fps a held direction fires at once, again after 12 frames (0.2s), then after
			// 0.18s, 0.162s and so on down to 0.1s.
			input.m_changeTimer -= Time.deltaTime;
			if (input.m_changeTimer <= 0.0f)
			{
				input.m_changeTimer = input.m_changeTime;
				input.m_changeTime *= SystemInput.DIRECTION_BUTTON_CHANGE_TIME_MULT;
				input.m_changeTime = Mathf.Max(SystemInput.DIRECTION_BUTTON_CHANGE_TIME_MIN, input.m_changeTime);
			}
			else
			{
				input.m_inputDown.UnsetAt((int)eInput.Left);
				input.m_inputDown.UnsetAt((int)eInput.Right);
				input.m_inputDown.UnsetAt((int)eInput.Up);
				input.m_inputDown.UnsetAt((int)eInput.Down);
			}
		}
		
		// Keeps only bits that were held last frame and are not held now.
		input.m_inputUp.Value &= ~(input.m_input.Value);
		
		// accumulate controller only into global
		m_inputDown.Value |= input.m_inputDown.Value;
		// The combined masks are written only here, so a slot that is not updated this frame adds
		// nothing to them.
		m_input.Value |= input.m_input.Value;
		m_inputUp.Value |= input.m_inputUp.Value;
	}
	
	/// <summary>
	/// Rescales a stick vector's length from 0.2..0.9 to 0..1 and keeps its direction: length 0.55
	/// becomes 0.5, length 0.1 becomes 0, and length 1 stays 1.
	/// </summary>
	private static Vector2 AdjustForDeadZone(Vector2 input)
	{
		float magSqrt = Utils.NormalizeMag(ref input);
		magSqrt = Mathf.Clamp(magSqrt, -1.0f, 1.0f);
		magSqrt = Mathf.InverseLerp(0.2f, 0.9f, Mathf.Abs(magSqrt)) * Mathf.Sign(magSqrt);
		return (input * magSqrt);
	}
	
	/// <summary>
	/// Gamepad slots map to InControl device indices unchanged; any other value gives
	/// INPUT_INVALID.
	/// </summary>
	private static int ToInControlDeviceId(eController id)
	{
		if ((id < eController.Controller1) || (id > eController.Controller4))
		{
			return (INPUT_INVALID);
		}
		return ((int)id);
	}
	
	/// <summary>
	/// Keyboard1 to Keyboard4 map to 0 to 3, the index into KEYBOARD_DEVICE_NAMES.
	/// </summary>
	private static int ToKeyboardDeviceId(eController id)
	{
		if ((id < eController.Keyboard1) || (id > eController.Keyboard4))
		{
			return (INPUT_INVALID);
		}
		return ((int)id - (int)eController.Keyboard1);
	}
	
	/// <summary>
	/// Combines the two mappings above into the id stored in ControllerBinding.m_controllerId.
	/// </summary>
	private static int ToDeviceId(eController controllerType)
	{
		if ((controllerType >= eController.Controller1) && (controllerType <= eController.Controller4))
		{
			return ((int)controllerType);
		}
		if ((controllerType >= eController.Keyboard1) && (controllerType <= eController.Keyboard4))
		{
			return ((int)controllerType - (int)eController.Keyboard1);
		}
		return (INPUT_INVALID);
	}
	
	/// <summary>
	/// Saves or loads through one code path using the keys input.ver, input.bind (the record
	/// count), input.bind.0.name, input.bind.0.id, input.bind.0.bind and so on, then
	/// input.sharekbd. After a load the slots are relinked to the matching records.
	/// </summary>
	public void Sync(SaveHelper save)
	{
		// version
		int version = save.GetLoading() ? (-1) : (SystemInput.SAVE_VERSION);
		// When loading, version starts at -1, so unless the save supplies a value it fails the
		// required-version check.
		save.Sync("input.ver", ref version);
		
		// old system, no reason to load
		if (save.GetLoading() == true)
		{
			if (version < SystemInput.SAVE_VERSION_REQUIRED)
			{
				return;
			}
		}
		
		// count (output size)
		int controllerCount = m_controllerBindings.Count;
		save.Sync("input.bind", ref controllerCount);
		
		// manage loading
		if (save.GetLoading() == true)
		{
			// Loaded records replace the existing list rather than adding to it.
			m_controllerBindings.Clear();
		}
		
		for (int i = 0; i < controllerCount; i++)
		{
			// load/save (new/output)
			ControllerBinding controllerItem = (save.GetLoading() == true) ? (new ControllerBinding()) : (m_controllerBindings[i]);
			
			// manage loading
			if (save.GetLoading() == true)
			{
				m_controllerBindings.Add(controllerItem);
			}
			
			string prefixString = "input.bind." + i + ".";
			save.Sync(prefixString + "name", ref controllerItem.m_controllerName);
			save.Sync(prefixString + "id", ref controllerItem.m_controllerId);
			save.Sync(prefixString + "bind", ref controllerItem.m_binding);
		}
		
		// play config
		save.Sync("input.sharekbd", ref m_sharedKeyboard);
		
		// assign controllers to inputs
		if (save.GetLoading() == true)
		{
			// Slots still point at records from before the load, so they must be relinked to the
			// loaded ones.
			AssignControllerInputBindings();
		}
	}
	
	/// <summary>
	/// A bound key wins. Otherwise, with a shared keyboard only Keyboard1 falls back to the default
	/// keys, so an unbound Keyboard2 reads nothing rather than the arrows.
	/// </summary>
	private bool GetKeyInput(ControllerInput input, eController controllerType, eInput inputType, params KeyCode[] codes)
	{
		if (IsInputBound(input, inputType) == true)
		{
			return (Input.GetKey(GetInputKeyBind(input, inputType)));
		}
		if ((m_sharedKeyboard == true) && (controllerType != eController.Keyboard1))
		{
			return (false);
		}
		for (int i = 0, iMax = codes.Length; i < iMax; i++)
		{
			if (Input.GetKey(codes[i]) == true)
			{
				return (true);
			}
		}
		return (false);
	}
	
	/// <summary>
	/// Same rules as GetKeyInput, but for keys pressed this frame.
	/// </summary>
	private bool GetKeyInputDown(ControllerInput input, eController controllerType, eInput inputType, params KeyCode[] codes)
	{
		if (IsInputBound(input, inputType) == true)
		{
			return (Input.GetKeyDown(GetInputKeyBind(input, inputType)));
		}
		if ((m_sharedKeyboard == true) && (controllerType != eController.Keyboard1))
		{
			return (false);
		}
		for (int i = 0, iMax = codes.Length; i < iMax; i++)
		{
			if (Input.GetKeyDown(codes[i]) == true)
			{
				return (true);
			}
		}
		return (false);
	}
}
