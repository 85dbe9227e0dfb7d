/*
 * Holds integer constants for the Rewired input system: action ids with their category and display
 * names, category ids, one default layout id per controller kind, and player ids. The attributes
 * on action and player fields carry metadata only, and the int values are what callers pass when
 * they read input. Every member is const, so each number is compiled into its callers, and a
 * changed value takes effect only once those callers are rebuilt. The classes are static and hold
 * no other state, so no call order applies.
 */
namespace RewiredConsts
{
    /// <summary>
    /// Action ids lie between 66 and 138 with gaps (69, 75 to 78 and 120 are unused), and no two
    /// fields share a value, so an id maps back to at most one field here. Field order groups
    /// actions by categoryName and does not follow the numbers.
    /// </summary>
    public static class Action
    {
        /// <summary>
        /// Vertical (74) is declared before Horizontal (73), so code must use these names rather
        /// than assume that ids rise in declaration order.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Movement", friendlyName = "Vertical Movement")]
        public const int Vertical = 74;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Movement", friendlyName = "Horizontal Movement")]
        public const int Horizontal = 73;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Movement", friendlyName = "Sprint")]
        public const int Sprint = 79;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Movement", friendlyName = "Navigate Hotbar")]
        public const int NavigateHotbar = 80;
        /// <summary>
        /// The three contextual actions are 66, 82 and 84, which are not consecutive, so they
        /// cannot be reached by adding an offset to Context1.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Contextual Action 1")]
        public const int Context1 = 66;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Contextual Action 2")]
        public const int Context2 = 82;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Contextual Action 3")]
        public const int Context3 = 84;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Open Grumboire")]
        public const int Grumboire = 86;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Farm Decoration Mode")]
        public const int EditMode = 68;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Decoration Menu")]
        public const int DecorateMenu = 85;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Expand Quest Panel")]
        public const int ExpandQuest = 70;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Hide Unhide Quest Menu")]
        public const int ToggleQuestMenu = 71;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Gameplay", friendlyName = "Pause")]
        public const int Pause = 67;
        /// <summary>
        /// The contextual menu action and tab navigation use 98 to 100, but Scroll sits apart at
        /// 87.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Menus", friendlyName = "Menu Contextual Action")]
        public const int MenuAction = 98;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Menus", friendlyName = "Navigate Tabs")]
        public const int NavigateTab = 99;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Menus", friendlyName = "Navigate Subtabs")]
        public const int NavigateSubtab = 100;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Menus", friendlyName = "Scrolling")]
        public const int Scroll = 87;
        /// <summary>
        /// Select is 72 and Cancel is 83, while the two navigation axes take 96 and 97.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "UI Navigation", friendlyName = "Submit Selection")]
        public const int Select = 72;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "UI Navigation", friendlyName = "Cancel")]
        public const int Cancel = 83;
        /// <summary>
        /// UIHorizontal and UIVertical both carry the friendly name Navigate, so only the id or the
        /// field name tells the two axes apart, and a lookup by friendly name cannot separate them.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "UI Navigation", friendlyName = "Navigate")]
        public const int UIHorizontal = 96;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "UI Navigation", friendlyName = "Navigate")]
        public const int UIVertical = 97;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Battle", friendlyName = "End Turn")]
        public const int EndTurn = 101;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Battle", friendlyName = "Flee Battle")]
        public const int FleeBattle = 102;
        /// <summary>
        /// Arcade buttons 1 to 3 are 103 to 105, but button 4 is 113 because developer actions hold
        /// 106 to 112. Adding an index to ArcadeButton1 would therefore reach FreecamToggle at 106
        /// instead of button 4.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Arcade", friendlyName = "Arcade Button 1")]
        public const int ArcadeButton1 = 103;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Arcade", friendlyName = "Arcade Button 2")]
        public const int ArcadeButton2 = 104;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Arcade", friendlyName = "Arcade Button 3")]
        public const int ArcadeButton3 = 105;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Arcade", friendlyName = "Arcade Button 4")]
        public const int ArcadeButton4 = 113;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Debug Menu Toggle")]
        public const int DebugMenu = 126;
        /// <summary>
        /// FastPlay, Screenshot and FreecamToggle all have the friendly name Action0, as do the
        /// three Non-Remappable key actions, so these six can be told apart only by id.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Action0")]
        public const int FastPlay = 89;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Action0")]
        public const int Screenshot = 90;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Action0")]
        public const int FreecamToggle = 106;
        /// <summary>
        /// Cheatcode inputs fill the contiguous block 107 to 112, with four d-pad directions
        /// followed by right and left bumper.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Cheatcode Down")]
        public const int gamepad_dpad_down = 107;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Cheatcode Right")]
        public const int gamepad_dpad_right = 108;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Cheatcode Up")]
        public const int gamepad_dpad_up = 109;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Cheatcode Left")]
        public const int gamepad_dpad_left = 110;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Cheatcode RB")]
        public const int rightBumper = 111;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Cheatcode LB")]
        public const int leftBumper = 112;
        /// <summary>
        /// Freecam ids run from 114 to 122 but not in declaration order: follow is 118, speed 119,
        /// zoom 121 and freeze 122, and 120 is unused.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Freecam Pitch")]
        public const int freeCam_pitch = 114;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Freecam Orientation")]
        public const int freeCam_orientation = 115;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Freecam Roll")]
        public const int freeCam_roll = 116;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Freecam Pan")]
        public const int freeCam_pan = 117;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Freecam Speed")]
        public const int freeCam_speed = 119;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Freecam Zoom")]
        public const int freeCam_zoom = 121;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Freecam Follow")]
        public const int freeCam_follow = 118;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Freecam Freeze")]
        public const int freeCam_freeze = 122;
        /// <summary>
        /// freeCame_changeMode holds 138, the highest action id in the class.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Freecam Change Mode")]
        public const int freeCame_changeMode = 138;
        /// <summary>
        /// Alt freecam actions use 127 and 130 to 137, and 128 and 129 between them belong to the
        /// Non-Remappable mouse axes.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Alt Freecam Launch")]
        public const int afc_launch = 127;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Alt Freecam Forward")]
        public const int afc_forward = 130;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Alt Freecam Horizontal")]
        public const int afc_horizontal = 131;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Alt Freecam Vertical")]
        public const int afc_vertical = 132;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Alt Freecam FOV")]
        public const int afc_fov = 133;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Alt Freecam Hide UI")]
        public const int afc_hideUI = 134;
        /// <summary>
        /// By their friendly names, afc_speed_ is the Speed + action and afc_speed_0 is the Speed -
        /// action.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Alt Freecam Speed +")]
        public const int afc_speed_ = 135;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Alt Freecam Speed -")]
        public const int afc_speed_0 = 136;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Developer Controls", friendlyName = "Alt Freecam Reset")]
        public const int afc_reset = 137;
        /// <summary>
        /// Three key actions take 91 to 93, and the two mouse axes take 128 and 129.
        /// </summary>
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Non-Remappable", friendlyName = "Action0")]
        public const int DigitalBackspace = 91;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Non-Remappable", friendlyName = "Action0")]
        public const int DigitalSpace = 92;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Non-Remappable", friendlyName = "Action0")]
        public const int DigitalShift = 93;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Non-Remappable", friendlyName = "House Horizontal")]
        public const int MouseHorizontal = 128;
        [Rewired.Dev.ActionIdFieldInfo(categoryName = "Non-Remappable", friendlyName = "House Vertical")]
        public const int MouseVertical = 129;
    }

    /// <summary>
    /// Category ids are numbers kept separate from the categoryName strings on Action fields, and
    /// nothing here links the two. Their names also differ in places, such as Navigation against UI
    /// Navigation and Dev against Developer Controls. Default is 0 and the rest run from 8 to 15,
    /// with Dev at 8 ahead of Movement at 9.
    /// </summary>
    public static class Category
    {
        public const int Default = 0;
        public const int Movement = 9;
        public const int Gameplay = 10;
        public const int Menus = 11;
        public const int Navigation = 12;
        public const int Battle = 13;
        public const int Arcade = 14;
        public const int Dev = 8;
        public const int Non_Remappable = 15;
    }

    /// <summary>
    /// Each controller kind has one layout, Default, and all four use id 0, so a layout id has
    /// meaning only together with its controller kind.
    /// </summary>
    public static class Layout
    {
        public static class CustomController
        {
            public const int Default = 0;
        }

        public static class Joystick
        {
            public const int Default = 0;
        }

        public static class Keyboard
        {
            public const int Default = 0;
        }

        public static class Mouse
        {
            public const int Default = 0;
        }
    }

    public static class Player
    {
        /// <summary>
        /// System uses Rewired's reserved system player id 9999999, which keeps it well clear of
        /// the zero-based ids of ordinary players such as Player0.
        /// </summary>
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName = "System")]
        public const int System = 9999999;
        [Rewired.Dev.PlayerIdFieldInfo(friendlyName = "Player0")]
        public const int Player0 = 0;
    }
}
