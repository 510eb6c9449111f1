// The startup scene that Unity would load: the objects src/ looks up, with the real components.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

public static class StartScene
{
    // Components fetched through DataCore.GetCore().GetComponent<T>(), added when they are in the build.
    public static readonly string[] CoreComponents = {
        "ARDIServer", "DynamicServerSource", "InteractionSystem", "ControlSystem", "AlarmManager", "DisplayModeBase",
        "FaderSystem", "SearchIndex", "ScriptSystemNewUI", "ARDIHistoryPlayback", "RelationshipDetails",
        "RelationshipPathCollection", "RelationshipVis", "PlayerGuidance", "PropertyDisplay", "ShowTagged", "PinSet",
        "FilterSystem", "PropertyFlowManager", "AlertOverlayCamera", "WebProbePeopleUnifi", "EnvironmentConstraints",
        "DateRangeUI", "CameraSystem", "TextureHub", "PeopleList", "OptimisedEnvBuild",
        "DynamicLayoutManager", "SceneBuilder360", "EvacuationPoints", "EditMode", "LocalIPCServer", "ShaderHistory", "ScriptQueue",   // no AutoFocusRegister: the AutoFocus behaviour adds it, and held empty it leaves "all" nothing to frame
        "TimeControlUI", "CollabConnection", "DataChangeRecorder", "RoamingCameras", "SubCameraUI", "IndicatorVis", "DynamicPanelHandler", "DataCore",
        "VariableSmoother" };   // drains the queue setsmooth fills
    // Core components left disabled in the scene (the code enables them: OptimisedEnvBuild.StartFade the collaboration).
    public static readonly string[] DisabledCore = { "CollabConnection" };
    // Components fetched through Camera.main.GetComponent<T>().
    public static readonly string[] CameraComponents = {
        "VEMouseUI", "IndustrialUI", "EditorMode", "PointerOverlay", "DisplayUI", "Skybox",
        "RelationshipOverlay", "OrbitalUI", "InteractionMenu", "DisplayRecording", "ControlledBy", "ScriptSystemNewUI",
        "RecentScans", "PointChooser", "MapUI", "ChoosePipe", "AudioSequencePlayer", "ActivityDisplay", "AdvancedLOD", "PointerOverlayUI",
        "PropertyRecorder" };   // the chart DisplayRecording draws samples it
    // Objects found by name.
    public static readonly string[] NamedObjects = { "TrailBaseObject", "Environment", "Plant Rules", "ScriptUI", "Feature Controls" };

    // Objects that hold components of their own: name, components; "Camera Pivot" is the main camera's parent.
    public static readonly string[][] Holders = { new[] { "Camera Pivot", "OrbitalCamera" }, new[] { "Escapable", "Escapable" },
        new[] { "Marker Tracking", "UnifiedMarkerTracking" }, new[] { "VR Camera Rig", "VRCameraState" },
        new[] { "Share Handlers", "ShareVisionMode", "ShareSelectLevel", "ShareSubCamPanelMove", "ShareSubCamResize", "ShareToggleViewMode",
            "ShareSuggestion", "ShareRemoveCamera", "ShareLevels", "ShareAttachSubCamera", "ShareAddFeedCamera", "ShareCloseSelected",
            "ShareRunScript", "ShareCancelBroadcast", "ShareIconToolbar" },
        new[] { "ServerStatus", "ServerStatus" }, new[] { "ConnectionDetails", "ConnectionDetails" },   // the connection screens
        new[] { "ServerBrowser", "ServerBrowser" }, new[] { "ServerCreator", "ServerCreator" },
        new[] { "SiteBrowser", "SiteBrowser" },   // the sub-site list of a server that has several
        new[] { "LShaft" },   // holds the script beacon's light-shaft prefab (scriptaddbeacon)
        new[] { "Point light", "Light" },   // the scene light LightingFollow carries
        new[] { "Shortcuts", "KeyboardShortcuts", "StretchEditor" },   // F-key shortcuts, F6's stretch editor
        new[] { "Grid", "GridCreator" } };   // the site grid ShowGrid sets up, in the camera rig
    // Parts of the wired placeholders the code reaches into: path below a scene object, components to add.
    public static readonly string[][] Parts = { new[] { "DataCore/NameBar", "Image", "UINameBar", "UIToggleDisplay" },
        new[] { "ConnectionDetails", "Animator" }, new[] { "ServerBrowser", "Animator" }, new[] { "ServerCreator", "Animator" },
        new[] { "ServerBrowser/ServerButton", "UIServerButton" }, new[] { "ServerBrowser/ServerButton/Label", "Text" },
        new[] { "ServerBrowser/DeleteButton", "UIServerButton" }, new[] { "ServerCreator/URL", "InputField" }, new[] { "ServerCreator/Username", "InputField" },
        new[] { "DataCore/UIPlayList/VMButton", "UIPlayButton" }, new[] { "DataCore/UIPlayList/VMButton/FullName", "Text" }, new[] { "DataCore/UIPlayList/VMButton/Icon", "Image" },
        new[] { "DataCore/Centerpiece/Circle" }, new[] { "DataCore/Centerpiece/Pointer/Arrow" }, new[] { "DataCore/LevelControl", "LevelUI", "Animator" },
        new[] { "DataCore/ChooseAssetUI/AssetButton", "UIAssetButton" }, new[] { "DataCore/ChooseAssetUI/AssetButton/Label", "Text" }, new[] { "DataCore/Lightbulb", "Light" },
        new[] { "DataCore", "Animator" }, new[] { "DataCore/BufferOverlay", "Animator" },
        new[] { "DataCore/UI", "Animator" }, new[] { "DataCore/ScriptImagePanel", "Animator" }, new[] { "DataCore/ScriptImagePanel/Player", "UniversalMediaPlayer", "RawImage" },   // viewmedia shows its image or film in the RawImage
        new[] { "DataCore/POC/Heading", "Text" },
        new[] { "DataCore/UIPersp/LockButton/Label", "Text" }, new[] { "Camera Pivot/PerspUI/LockButton/Label", "Text" },
        new[] { "DataCore/UIPersp/LockedHalo", "Animator" }, new[] { "VR Camera Rig/VRCamera", "Camera" }, new[] { "VR Camera Rig/SteamVRObjects" },
        new[] { "DataCore/DisplayLegend/LegendBox/LegendItem", "Image" }, new[] { "DataCore/DisplayLegend/LegendBox/LegendItem/Label", "Text" }, new[] { "Camera Pivot/PerspUI/LockedHalo", "Animator" },
        new[] { "DataCore/Toggles", "ToggleSet" }, new[] { "DataCore/FilterUIControl/ScrollRect", "ScrollRect" },
        new[] { "DataCore/FilterUIControl/ScrollRect/Content/FilterButton", "UIFilterButton" },
        new[] { "DataCore/FilterUIControl/ScrollRect/Content/FilterButton/FullName", "Text" },
        new[] { "DataCore/FilterUIControl/ScrollRect/Content/FilterButton/BasedOn", "Text" }, new[] { "DataCore/FilterUIControl", "FilterUI", "Animator" },
        new[] { "DataCore/RelList/Header/PointName", "Text" }, new[] { "DataCore/RelList/SubHeader/PointName", "Text" },
        new[] { "DataCore/RelList/Item", "Image" }, new[] { "DataCore/RelList/Item/PointName", "Text", "RelModeButton" }, new[] { "DataCore/RelList/Item/Text", "Text" }, new[] { "DataCore/RelList", "RelationshipList" },
        new[] { "Main Camera/Canvas", "Canvas" }, new[] { "Main Camera/Canvas/Selection Panel", "NewUIMode" },   // VEMouseUI's selection panel
        new[] { "Main Camera/Canvas/Selection Panel/NameTag/AssetName", "Text" }, new[] { "Main Camera/Canvas/Selection Panel/NameTag/AssetTag", "Text" },
        new[] { "Main Camera/Canvas/Selection Panel/ViewOptions" }, new[] { "Main Camera/Canvas/Selection Panel/Templates/Empty" },
        new[] { "Main Camera/Canvas/Selection Panel/Templates/CollapseSection", "CollapsibleSet" }, new[] { "Main Camera/Canvas/Selection Panel/Templates/CollapseSection/Text", "Text" },
        new[] { "Main Camera/Canvas/Selection Panel/Templates/Alert", "Animator" }, new[] { "Main Camera/Canvas/Selection Panel/Templates/Alert/FieldName", "Text" },
        new[] { "Main Camera/Canvas/Selection Panel/Templates/Alert/Origin", "Text" }, new[] { "Main Camera/Canvas/Selection Panel/Templates/Alert/URLButton", "URLButton" },
        new[] { "Main Camera/Canvas/Selection Panel/Values/ScrollRegion", "UIVerticalManager" },
        // its value cards: the section heading (local, referenced), a measurement row (name, value, trend button) and a
        // status row (its background's circle takes the state's colour)
        new[] { "Main Camera/Canvas/Selection Panel/Templates/Section/Text", "Text" }, new[] { "Main Camera/Canvas/Selection Panel/Templates/ReferenceSection/Text", "Text" },
        new[] { "Main Camera/Canvas/Selection Panel/Templates/Measurement/FieldName", "Text" }, new[] { "Main Camera/Canvas/Selection Panel/Templates/Measurement/Value", "Text" },
        new[] { "Main Camera/Canvas/Selection Panel/Templates/Measurement/MoreButton", "MoreButton" },
        new[] { "Main Camera/Canvas/Selection Panel/Templates/Status/FieldName", "Text" }, new[] { "Main Camera/Canvas/Selection Panel/Templates/Status/Value", "Text" },
        new[] { "Main Camera/Canvas/Selection Panel/Templates/Status/BGImage/Circle", "Image" }, new[] { "Main Camera/Canvas/Selection Panel/Templates/Status/MoreButton", "MoreButton" },
        // its popup list (relationship walking): the item button template with its Name label, heading, content box
        new[] { "Main Camera/Canvas/Selection Panel/ListMenu/Panel/Content/StyleButton", "Button", "PopupMenuButton" },
        new[] { "Main Camera/Canvas/Selection Panel/ListMenu/Panel/Content/StyleButton/Name", "Text" }, new[] { "Main Camera/Canvas/Selection Panel/ListMenu/Panel/Heading", "Text" },
        new[] { "Main Camera/Canvas/Selection Panel/ListMenu", "PopupListMenu" },
        // the main UI's popup list (time control, perspectives, display modes): the same parts as the selection panel's
        new[] { "DataCore/PopupMenu/Panel/Content/StyleButton", "Button", "PopupMenuButton" }, new[] { "DataCore/PopupMenu/Panel/Content/StyleButton/Name", "Text" },
        new[] { "DataCore/PopupMenu/Panel/Heading", "Text" }, new[] { "DataCore/PopupMenu", "PopupListMenu" },
        new[] { "DataCore/Aggregator/Label", "Text" },   // TimeControlUI's aggregator button and its label
        // the collaboration's text chat (TextChatSession: the chat line, offered share (with its accept button) and share
        // command templates), its contact list and contact template (name; message and share buttons)
        new[] { "DataCore/TextChat/ChatObjectPrefab/Text", "Text" }, new[] { "DataCore/TextChat/ShareObjectPrefab/Text", "Text" },
        new[] { "DataCore/TextChat/ShareObjectPrefab/Accept", "Button" }, new[] { "DataCore/TextChat/ShareButtonPrefab", "Button" },
        new[] { "DataCore/TextChat/ShareButtonPrefab/Text", "Text" }, new[] { "DataCore/TextChat", "TextChatSession" },
        new[] { "DataCore/Contacts" }, new[] { "DataCore/ContactPrefab/Name", "Text" },
        new[] { "DataCore/ChooseAssetUI", "Animator" },   // the environment list's transition
        new[] { "DataCore/IconToolbar", "ChangeOverlay" },   // the toolbar's change monitor (off until its button)
        // the toolbar's icons, in the group its button opens and closes
        new[] { "DataCore/IconToolbar/Icons/ToggleVoxel", "Image" }, new[] { "DataCore/IconToolbar/Icons/ToggleBarChart", "Image" },
        new[] { "DataCore/IconToolbar/Icons/ToggleChanceNotice", "Image" }, new[] { "DataCore/IconToolbar/Icons/TogglePictureInPicture", "Image" },
        new[] { "DataCore/IconToolbar/Icons/ToggleAlarms", "Image" },
        // the perspective panel's confirmation (erase a camera: heading, yes and no buttons), and the panel set over
        // "Feature Controls" with its buttons (Camera: the perspectives; Display Mode: VisionModeUI)
        new[] { "Camera Pivot/PerspUI/PopupConf/Heading", "Text" }, new[] { "Camera Pivot/PerspUI/PopupConf", "PopupConfirm" }, new[] { "Camera Pivot/PerspUI", "Animator" },
        new[] { "Feature Controls", "ToggleSet" }, new[] { "Feature Controls/CameraButton", "Image", "Button" },
        new[] { "Feature Controls/DisplayModeButton", "Image", "Button" },
        // VisionModeUI: its mode tree's button template (name, compare button, branch toggle) in a scrolled list
        new[] { "Feature Controls/Display Mode/ModeList", "ScrollRect" }, new[] { "Feature Controls/Display Mode/ModeList/Content/VMButton", "Image", "UIVMButton" },
        new[] { "Feature Controls/Display Mode/ModeList/Content/VMButton/Name", "Text" },
        new[] { "Feature Controls/Display Mode/ModeList/Content/VMButton/Compare", "UIVMButton" },
        new[] { "Feature Controls/Display Mode/ModeList/Content/VMButton/Toggle", "Image" },
        new[] { "Feature Controls/Display Mode", "VisionModeUI", "Animator" },
        // 360 sphere prefab (SceneBuilder360), person marker (PeopleList), the floor map panel and its button
        new[] { "DataCore/ThreeSixtyPrefab", "Scene360", "MeshRenderer" }, new[] { "DataCore/TrackerPrefab", "TrackTarget", "MeshRenderer" },
        new[] { "DataCore/MapLoader", "MapLoader", "Animator" }, new[] { "DataCore/MapLoader/LoadingPanel/Label", "Text" }, new[] { "DataCore/MapButton", "MapSceneButton" },
        new[] { "DataCore/YearButton", "Text" }, new[] { "DataCore/MonthButton", "Text" },   // TimeControlUI's calendar heading
        // the script questionnaire and its answer popup (heading, the answer button template with its Name label)
        new[] { "DataCore/Questionnaire", "Questionnaire" }, new[] { "DataCore/Questionnaire/Popup/Panel/Content/StyleButton", "Button", "PopupChoiceButton" },
        new[] { "DataCore/Questionnaire/Popup/Panel/Content/StyleButton/Name", "Text" }, new[] { "DataCore/Questionnaire/Popup/Panel/Heading", "Text" },
        new[] { "DataCore/Questionnaire/Popup/Panel/Image Heading", "Text" }, new[] { "DataCore/Questionnaire/Popup/ScrollBar", "Scrollbar" },
        new[] { "DataCore/Questionnaire/Popup/Canvas", "ScrollRect" }, new[] { "DataCore/Questionnaire/Popup", "PopupChoice" },
        new[] { "DataCore/ScriptPanel", "PlayScriptButton" },   // the script panel: a typed fragment run by its Play button
        // the search panel (SearchUI in the toggle set): its field, the result list and the result button template (path, name labels)
        new[] { "DataCore/Toggles/Search/SearchIn", "InputField" }, new[] { "DataCore/Toggles/Search/ScrollRect", "ScrollRect" },
        new[] { "DataCore/Toggles/Search/ScrollRect/Content/Result", "UISearchButton" }, new[] { "DataCore/Toggles/Search/ScrollRect/Content/Result/FullName", "Text" },
        new[] { "DataCore/Toggles/Search/ScrollRect/Content/Result/Path", "Text" }, new[] { "DataCore/Toggles/Search", "SearchUI", "Animator" },
        // the sub-site list (its button template with a label), the server list's options window, PerspectiveUI's camera name popup
        new[] { "SiteBrowser", "Animator" }, new[] { "SiteBrowser/ServerButton", "UISiteButton" }, new[] { "SiteBrowser/ServerButton/Label", "Text" },
        new[] { "ServerBrowser/ConfigWindow", "OptionsPage" }, new[] { "Camera Pivot/PerspUI/PopupText", "PopupTextEntry" },
        new[] { "Camera Pivot/PerspUI/PopupText/Heading", "Text" }, new[] { "Camera Pivot/PerspUI/PopupText/Placeholder", "Text" },
        new[] { "Camera Pivot/PerspUI/CameraChooseButton", "PerspectiveCamera" }, new[] { "Camera Pivot/PerspUI/CameraChooseButton/Label", "Text" },
        new[] { "Camera Pivot/PerspUI/CameraDelButton", "PerspectiveCamera" },
        new[] { "LShaft/LightShaft", "LightShaft", "MeshRenderer", "Light" }, new[] { "DataCore/IconToolbar", "IconToolbar" },
        // LevelUI's per-level button templates (a label first child; the mute button's image)
        new[] { "DataCore/LevelControl/SoloButton", "LevelUIButton" }, new[] { "DataCore/LevelControl/SoloButton/Label", "Text" },
        new[] { "DataCore/LevelControl/MuteButton", "LevelUIButton", "Image" }, new[] { "DataCore/LevelControl/MuteButton/Label", "Text" },
        new[] { "DataCore/VEUI/LoadingText", "Text" },   // the builder's loading text, on the veil it fades away
        // EditMode's edit rig (MoveObject): four views (the first the perspective one), the selection UI and its placer
        new[] { "DataCore/EditModeBase/Perspective", "Camera" }, new[] { "DataCore/EditModeBase/Above", "Camera" },
        new[] { "DataCore/EditModeBase/Front", "Camera" }, new[] { "DataCore/EditModeBase/Left", "Camera" },
        new[] { "DataCore/EditModeBase", "DynamicObjectPlacement", "ObjectSelectionUI" },
        new[] { "ServerCreator", "TabToNextField" },   // Tab in the server form goes to the field below
        new[] { "DataCore/PanelBase", "DynamicPanel" },   // the script image panel DynamicPanelHandler clones (its close button)
        // the pinned values panel in the toggle set: its row list (the templates, left active as PinnedUI reads their clones'
        // texts at once: name (click unpins), asset, live value), apart from the background it watches
        new[] { "DataCore/Toggles/Pins/List/MeasurementButton/Name", "Text", "PinButton" }, new[] { "DataCore/Toggles/Pins/List/MeasurementButton/Location", "Text" },
        new[] { "DataCore/Toggles/Pins/List/MeasurementButton/Value", "Text" }, new[] { "DataCore/Toggles/Pins/List/EnumButton/Name", "Text", "PinButton" },
        new[] { "DataCore/Toggles/Pins/List/EnumButton/Location", "Text" }, new[] { "DataCore/Toggles/Pins/List/EnumButton/Value", "Text" },
        new[] { "DataCore/Toggles/Pins", "PinnedUI", "Animator" },
        // the pins panel PinThis buttons fill (PinList: a row template with its name, live value and unpin button), a pin button
        new[] { "DataCore/PinList/ScrollList/Interior/Row/FieldName", "Text" }, new[] { "DataCore/PinList/ScrollList/Interior/Row/Value", "Text" },
        new[] { "DataCore/PinList/ScrollList/Interior/Row/InfoButton", "Button", "PinThis" }, new[] { "DataCore/PinList", "PinList", "Animator" },
        new[] { "DataCore/PinThisButton", "Button", "PinThis" },
        // F8's binding editor: the model tree (BehaviourModelList, row template with title and icon) beside its binding details,
        // command tree (its rows under Commands) and language; the step parameters page
        new[] { "Shortcuts/BindingUI/Models/Content/Row", "Image", "BehaviourModelButton" }, new[] { "Shortcuts/BindingUI/Models/Content/Row/Title", "Text" },
        new[] { "Shortcuts/BindingUI/Models/Content/Row/Icon", "Image", "BehaviourModelButton" }, new[] { "Shortcuts/BindingUI/Models/Commands/Row", "Image", "TreeButton" },
        new[] { "Shortcuts/BindingUI/Models/Commands/Row/Title", "Text" }, new[] { "Shortcuts/BindingUI/Models/Commands/Row/Icon", "Image", "TreeButton" },
        new[] { "Shortcuts/BindingUI/Models", "BehaviourModelList", "AssetBindingDetails", "BehaviourTreeList", "LanguageTree" },
        new[] { "Shortcuts/BindingUI/Parameters", "StepParameters" }, new[] { "Shortcuts/BindingUI", "Animator" },
        new[] { "Shortcuts/BindingUI/Parameters/Result/Field", "InputField" },   // the written step, and the text parameter's editor
        new[] { "Shortcuts/BindingUI/Parameters/Content/text/Title", "Text" }, new[] { "Shortcuts/BindingUI/Parameters/Content/text/InputField", "InputField" },
        new[] { "DataCore/FadeCanvas", "Canvas" },   // the script fade's own canvas (fadefrom turns the fade image's parent off)
        // the play list (PlayUI, "Playback" in the toggle set, whichever builder): its rows in a scroll view
        new[] { "DataCore/UIPlayList", "PlayUI", "Animator" }, new[] { "DataCore/UIPlayList/ScrollRect", "ScrollRect" }, new[] { "DataCore/UIPlayList/ScrollRect/Content" },
        // the toggle set's buttons (their images take the active and passive colours)
        new[] { "DataCore/Toggles/Buttons/Search", "Image", "Button" }, new[] { "DataCore/Toggles/Buttons/Pins", "Image", "Button" },
        new[] { "DataCore/Toggles/Buttons/Playback", "Image", "Button" },
        // the selection panel's relationship and action cards (a row template alone in its scroll region, a scroll bar) and
        // the values card's single row ("Look Inside")
        new[] { "Main Camera/Canvas/Selection Panel/RelList/Background/ScrollRegion/SinglePoint/PointName", "Text" },
        new[] { "Main Camera/Canvas/Selection Panel/RelList/Scrollbar", "Scrollbar" },
        new[] { "Main Camera/Canvas/Selection Panel/Actions/Background/ScrollRegion/SinglePoint/PointName", "Text", "Button", "URLButton" },
        new[] { "Main Camera/Canvas/Selection Panel/Actions/Scrollbar", "Scrollbar" },
        new[] { "Main Camera/Canvas/Selection Panel/Values/SinglePoint/PointName", "Text", "URLButton" },
        new[] { "Main Camera/Canvas/Selection Panel/Values/SinglePoint/PointValue", "Text" } };
    // The edit rig's views: camera path, viewport rect (x y w h, the quarter ObjectSelectionUI labels), position, looking at, orthographic.
    public static readonly string[][] Views = { new[] { "DataCore/EditModeBase/Perspective", "0.5 0.5 0.5 0.5", "10 12 -26", "10 0 -10", "false" },
        new[] { "DataCore/EditModeBase/Above", "0 0.5 0.5 0.5", "10 30 -9.99", "10 0 -10", "true" }, new[] { "DataCore/EditModeBase/Front", "0.5 0 0.5 0.5", "10 0 -40", "10 0 -10", "true" },
        new[] { "DataCore/EditModeBase/Left", "0 0 0.5 0.5", "-20 0 -10", "10 0 -10", "true" } };

    // Laid out in the inspector where the code goes by position: object path, local x, y (the server form: URL above Username).
    public static readonly string[][] Layout = { new[] { "ServerCreator/URL", "0", "-200" }, new[] { "ServerCreator/Username", "0", "-240" } };

    // Resources prefabs (missing art) with the components the code reaches for on them: Resources path, components.
    // A part below a prefab is a child named after the field that holds it: path below the prefab, components.
    public static readonly string[][] Prefabs = { new[] { "Prefabs/TextWorldOverlay", "FaderBillboard" },
        new[] { "Prefabs/TextWorldOverlay/BG", "MeshRenderer" }, new[] { "Prefabs/TextWorldOverlay/Value", "TextMesh", "MeshRenderer" },
        new[] { "ScriptSystem/Indicators/2D/LargeIndicator" }, new[] { "ScriptSystem/Indicators/2D/LargeIndicator/Label", "Text" },
        new[] { "ScriptSystem/Indicators/2D/LargeIndicator/Foreground", "Image" }, new[] { "prefabs/particle_prefabs/particle_gas", "ParticleSystem" },
        // the FlatIndicator's other styles (smalltop, smallmid, speechmid), with the same label and foreground
        new[] { "ScriptSystem/Indicators/2D/SmallIndicatorTop" }, new[] { "ScriptSystem/Indicators/2D/SmallIndicatorTop/Label", "Text" },
        new[] { "ScriptSystem/Indicators/2D/SmallIndicatorTop/Foreground", "Image" },
        new[] { "ScriptSystem/Indicators/2D/SmallIndicatorMid" }, new[] { "ScriptSystem/Indicators/2D/SmallIndicatorMid/Label", "Text" },
        new[] { "ScriptSystem/Indicators/2D/SmallIndicatorMid/Foreground", "Image" },
        new[] { "ScriptSystem/Indicators/2D/BubbleIndicatorBottom" }, new[] { "ScriptSystem/Indicators/2D/BubbleIndicatorBottom/Label", "Text" },
        new[] { "ScriptSystem/Indicators/2D/BubbleIndicatorBottom/Foreground", "Image" },
        new[] { "Prefabs/ImageWorldOverlay", "FaderBillboardImage" }, new[] { "Prefabs/ImageWorldOverlay/BG", "MeshRenderer" },
        new[] { "Prefabs/ImageWorldOverlay/Img", "MeshRenderer" },
        new[] { "Prefabs/AssetPointer", "MeshRenderer" }, new[] { "Prefabs/AssetPointer/Number", "TextMesh" },
        new[] { "Prefabs/VideoOverlay", "FaderBillboardVideo" }, new[] { "Prefabs/VideoOverlay/BG", "MeshRenderer" }, new[] { "Prefabs/VideoOverlay/Value", "MeshRenderer" } };
    // Inspector values on a prefab's component: Resources path, "Component.member", value (particle_gas plays once: emit waits for its end).
    public static readonly string[][] PrefabValues = { new[] { "prefabs/particle_prefabs/particle_gas", "ParticleSystem.loop", "false" } };

    // Inspector links from a script's field to a scene object: "Script.field", object name.
    public static readonly string[][] Links = { new[] { "PerspectiveUI.CameraPivot", "Camera Pivot" },
        new[] { "ServerStatus.ServerList", "ServerBrowser" }, new[] { "ServerStatus.ConDetails", "ConnectionDetails" },
        new[] { "ConnectionDetails.ServerList", "ServerBrowser" }, new[] { "ConnectionDetails.ServerButton", "ServerStatus" },
        new[] { "ServerBrowser.AddServerUI", "ServerCreator" }, new[] { "ServerBrowser.StatusUI", "ConnectionDetails" },
        new[] { "UIServerButton.Brw", "ServerBrowser" },
        new[] { "VRCameraState.mainCam", "Main Camera" }, new[] { "DisplayModeLegend.LegendBase", "LegendItem" }, new[] { "VRCameraState.VRCamera", "VRCamera" },
        new[] { "FilterSystem.Toggler", "Toggles" }, new[] { "FilterUI.Toggler", "Toggles" }, new[] { "FilterUI.ToDuplicate", "FilterButton" },
        new[] { "ControlledBy.Obj", "PerspUI" }, new[] { "RelationshipVis.RelList", "RelList" }, new[] { "VEMouseUI.UI_Mouse_Selection", "Selection Panel" },
        new[] { "MapSceneButton.ML", "MapLoader" }, new[] { "ConnectionDetails.SiteList", "SiteBrowser" }, new[] { "UISiteButton.Brw", "SiteBrowser" }, new[] { "PerspectiveCamera.UI", "PerspUI" },
        new[] { "IconToolbar.Pointers", "Main Camera" }, new[] { "IconToolbar.Perspective", "PerspUI" },
        new[] { "LevelUIButton.UI", "LevelControl" },
        new[] { "OptimisedEnvBuild.UIPersp", "PerspUI" },   // the builder activates the saved "Default" camera on the scene's PerspectiveUI
        new[] { "OptimisedEnvBuild.VEText", "LoadingText" }, new[] { "TrainingEnvBuild.VEText", "LoadingText" },
        new[] { "KeyboardShortcuts.Options", "ConfigWindow" }, new[] { "KeyboardShortcuts.ScriptUI", "ScriptUI" },
        new[] { "DynamicLayoutManager.Objects", "DataCore" }, new[] { "PinList.Toggles", "Toggles" },   // the layout reads the DynamicEnvBuild's objects
        // the collaboration's handlers reach the level panel and the icon toolbar; its chat and contact list
        new[] { "ShareSelectLevel.Levels", "LevelControl" }, new[] { "ShareLevels.Levels", "LevelControl" }, new[] { "ShareIconToolbar.ICT", "IconToolbar" },
        new[] { "CollabConnection.TextChatUI", "TextChat" }, new[] { "CollabConnection.ContactList", "Contacts" },
        new[] { "TimeControlUI.PopupUI", "PopupMenu" }, new[] { "TimeControlUI.PopupList", "PopupMenu" }, new[] { "PerspectiveUI.PopupUI", "PopupMenu" },
        new[] { "VisionModeUI.PopupUI", "PopupMenu" }, new[] { "UIVMButton.VMUI", "Display Mode" }, new[] { "KeyboardShortcuts.VModes", "Display Mode" },
        new[] { "PropertyDisplay.Overlay", "Main Camera" },   // the main camera's PointerOverlayUI
        new[] { "ARDIServer.Browser", "ServerBrowser" } };   // the recent-server list ARDIServer writes
    // Inspector values of scripts' fields: "Script.field", value (IndustrialUI: the click popup, picking on every layer).
    public static readonly string[][] Values = { new[] { "IndustrialUI.Mode", "click" }, new[] { "IndustrialUI.ColliderLayer", "-1" },
        new[] { "ServerStatus.OpenByDefault", "true" },   // the server button opens the connection details while unconnected
        new[] { "OrbitalCamera.Movement", "Free" },   // OrbitalCamera flies on arrows/WASD (as PointOfInterest hands it back)
        new[] { "FaderSystem.DefaultAlphaColour", "_Color" },   // the fader's alpha colour property
        new[] { "MapSceneButton.ARDIID", "1" },   // the map button shows the site's environment
        // EnvOnlyBuild: the environment and the placed object on layer 8 (the object is on Default while placed); placing follows layer 8
        new[] { "EnvOnlyBuild.ObjectCollisionLayer", "8" }, new[] { "DynamicObjectPlacement.CollideWith", "256" }, new[] { "DynamicObjectPlacement.AdjustWith", "512" },
        new[] { "EnvOnlyBuild.CollisionLayerNumber", "8" },
        // the builders put the assets on layer 8, "Interactive" (VRControls takes a hit on 256 as an asset; unhighlight returns
        // an asset from "Unfaded" to "Interactive"); highlights go to "Unfaded" (14); the mouse UI picks assets on layer 8
        new[] { "OptimisedEnvBuild.LayerNumber", "8" }, new[] { "DynamicEnvBuild.LayerNumber", "8" }, new[] { "FullEnvBuild.LayerNumber", "8" },
        new[] { "TrainingEnvBuild.LayerNumber", "8" }, new[] { "OptimisedEnvBuild.UnfadedLayer", "14" }, new[] { "TrainingEnvBuild.UnfadedLayer", "14" },
        new[] { "VEMouseUI.ColliderLayer", "256" } };
    // Inspector links on one object: object path, "Component.field", target path (an input field's own text).
    public static readonly string[][] ObjectLinks = { new[] { "ServerCreator/URL", "InputField.textComponent", "ServerCreator/URL" },
        new[] { "ServerCreator/Username", "InputField.textComponent", "ServerCreator/Username" },
        new[] { "DataCore/Questionnaire", "Questionnaire.Popup", "DataCore/Questionnaire/Popup" },
        new[] { "DataCore/Questionnaire/Popup", "PopupChoice.ListItem", "DataCore/Questionnaire/Popup/Panel/Content/StyleButton" },
        new[] { "DataCore/Questionnaire/Popup/Panel/Content/StyleButton", "PopupChoiceButton.Menu", "DataCore/Questionnaire/Popup" },
        new[] { "DataCore/ScriptPanel/Fld", "InputField.textComponent", "DataCore/ScriptPanel/Fld" },
        new[] { "DataCore/Toggles/Search", "SearchUI.ToDuplicate", "DataCore/Toggles/Search/ScrollRect/Content/Result" },
        new[] { "DataCore/Toggles/Search", "SearchUI.SearchIn", "DataCore/Toggles/Search/SearchIn" },
        new[] { "DataCore/Toggles/Search/ScrollRect/Content/Result", "UISearchButton.Parent", "DataCore/Toggles/Search" },
        new[] { "ServerBrowser", "ServerBrowser.ConfigWindow", "ServerBrowser/ConfigWindow" },
        new[] { "Camera Pivot/PerspUI", "PerspectiveUI.PopupText", "Camera Pivot/PerspUI/PopupText" },
        new[] { "DataCore/EditModeBase", "DynamicObjectPlacement.EditorCameraParent", "DataCore/EditModeBase" },
        new[] { "DataCore/Toggles/Pins", "PinnedUI.Toggle", "DataCore/Toggles" },
        new[] { "DataCore/Toggles/Pins", "PinnedUI.MeasurementButton", "DataCore/Toggles/Pins/List/MeasurementButton" },
        new[] { "DataCore/Toggles/Pins", "PinnedUI.EnumButton", "DataCore/Toggles/Pins/List/EnumButton" },
        new[] { "Camera Pivot/Main Camera/Canvas/Selection Panel", "NewUIMode.ListMenu", "Camera Pivot/Main Camera/Canvas/Selection Panel/ListMenu" },
        new[] { "Camera Pivot/Main Camera/Canvas/Selection Panel/ListMenu", "PopupListMenu.ListItem", "Camera Pivot/Main Camera/Canvas/Selection Panel/ListMenu/Panel/Content/StyleButton" },
        new[] { "Camera Pivot/Main Camera/Canvas/Selection Panel/ListMenu/Panel/Content/StyleButton", "PopupMenuButton.Menu", "Camera Pivot/Main Camera/Canvas/Selection Panel/ListMenu" },
        new[] { "DataCore/PinList", "PinList.ToDuplicate", "DataCore/PinList/ScrollList/Interior/Row" },
        new[] { "Shortcuts/BindingUI/Models", "BehaviourModelList.ToInstance", "Shortcuts/BindingUI/Models/Content/Row" },
        new[] { "Shortcuts/BindingUI/Models", "BehaviourTreeList.ToInstance", "Shortcuts/BindingUI/Models/Commands/Row" },
        new[] { "Shortcuts/BindingUI/Models", "BehaviourTreeList.Content", "Shortcuts/BindingUI/Models/Commands" },
        new[] { "Shortcuts/BindingUI/Parameters", "StepParameters.Language", "Shortcuts/BindingUI/Models" },
        new[] { "DataCore/UIPlayList/ScrollRect", "ScrollRect.content", "DataCore/UIPlayList/ScrollRect/Content" },   // the rows PlayUI scrolls
        new[] { "DataCore/PopupMenu", "PopupListMenu.ListItem", "DataCore/PopupMenu/Panel/Content/StyleButton" },
        new[] { "DataCore/PopupMenu/Panel/Content/StyleButton", "PopupMenuButton.Menu", "DataCore/PopupMenu" },
        new[] { "DataCore/IconToolbar", "ChangeOverlay.ToggleButton", "DataCore/IconToolbar/Icons/ToggleChanceNotice" },
        new[] { "DataCore/IconToolbar", "IconToolbar.ToggleVoxel", "DataCore/IconToolbar/Icons/ToggleVoxel" },
        new[] { "DataCore/IconToolbar", "IconToolbar.ToggleBarChart", "DataCore/IconToolbar/Icons/ToggleBarChart" },
        new[] { "DataCore/IconToolbar", "IconToolbar.ToggleChanceNotice", "DataCore/IconToolbar/Icons/ToggleChanceNotice" },
        new[] { "DataCore/IconToolbar", "IconToolbar.TogglePictureInPicture", "DataCore/IconToolbar/Icons/TogglePictureInPicture" },
        new[] { "DataCore/IconToolbar", "IconToolbar.ToggleAlarms", "DataCore/IconToolbar/Icons/ToggleAlarms" },
        new[] { "Camera Pivot/PerspUI", "PerspectiveUI.PopupConf", "Camera Pivot/PerspUI/PopupConf" },
        new[] { "Feature Controls/Display Mode", "VisionModeUI.VMButton", "Feature Controls/Display Mode/ModeList/Content/VMButton" } };
    // Object fields the scene leaves empty (no placeholder): object path, "Component.field" (the placer's object, set when placing).
    public static readonly string[][] Unset = { new[] { "DataCore/EditModeBase", "DynamicObjectPlacement.ToPosition" },
        new[] { "Prefabs/VideoOverlay", "FaderBillboardVideo.Follow" },   // (a Resources prefab) the panel stays where VideoPanel puts it
        new[] { "Shortcuts/BindingUI/Models", "BehaviourModelList.baseObject" },   // the binding editor lists the scene until F8 gives it a selection
        new[] { "DataCore/LevelControl", "LevelUI.Notify" } };   // a one-shot target its callers set
    // Sprites set in the inspector (the art is missing: a placeholder named after the field): object path, "Component.field".
    public static readonly string[][] Sprites = { new[] { "DataCore/NameBar", "Image.sprite" }, new[] { "DataCore/NameBar", "UIToggleDisplay.ClosedImage" } };   // the name bar open, closed
    // Input fields' inspector onValueChanged calls: field path, "Script.Method" (takes the text), object holding the script.
    public static readonly string[][] Edits = { new[] { "DataCore/Toggles/Search/SearchIn", "SearchUI.SetSearch", "DataCore/Toggles/Search" } };
    // Buttons' inspector onClick calls: button path, "Script.Method", object holding the script ("" = the button, ".." its parent)
    // [, a string argument].
    public static readonly string[][] Clicks = { new[] { "ServerStatus/Button", "ServerStatus.OpenServerList", "ServerStatus" },
        new[] { "ConnectionDetails/ServerListButton", "ConnectionDetails.OpenList", "ConnectionDetails" },
        new[] { "ConnectionDetails/CancelButton", "ConnectionDetails.Cancel", "ConnectionDetails" },
        new[] { "ServerBrowser/AddButton", "ServerBrowser.AddServer", "ServerBrowser" },
        new[] { "ServerBrowser/CloseButton", "ServerBrowser.CloseBrowser", "ServerBrowser" },
        new[] { "ServerBrowser/ServerButton", "UIServerButton.OpenServer", "" }, new[] { "ServerBrowser/DeleteButton", "UIServerButton.DeleteServer", "" },
        new[] { "ServerCreator/ConnectButton", "ServerCreator.Connect", "ServerCreator" },
        new[] { "ServerCreator/CancelButton", "ServerCreator.CloseCreator", "ServerCreator" },
        new[] { "DataCore/ChooseAssetUI/AssetButton", "UIAssetButton.SelectAsset", "" }, new[] { "DataCore/ChooseAssetUI/CancelButton", "AssetBrowser.Cancel", "DataCore/ChooseAssetUI" },
        new[] { "DataCore/Toggles/Search/ScrollRect/Content/Result", "UISearchButton.Activate", "" },
        new[] { "SiteBrowser/ServerButton", "UISiteButton.OpenServer", "" }, new[] { "SiteBrowser/CloseButton", "SiteBrowser.CloseBrowser", "SiteBrowser" },
        new[] { "ServerBrowser/ConfigButton", "ServerBrowser.ToggleConfig", "ServerBrowser" },
        new[] { "ServerBrowser/ConfigWindow/TouchOption", "OptionsPage.ToggleTouchControls", "ServerBrowser/ConfigWindow" },
        new[] { "Camera Pivot/PerspUI/SaveCamButton", "PerspectiveUI.SaveCamera", "UI/Feature Controls/Perspectives" },
        new[] { "Camera Pivot/PerspUI/PopupText/CommitButton", "PopupTextEntry.Commit", "UI/Feature Controls/Perspectives/PopupText" },
        new[] { "Camera Pivot/PerspUI/PopupText/CancelButton", "PopupTextEntry.Cancel", "UI/Feature Controls/Perspectives/PopupText" },
        new[] { "Camera Pivot/PerspUI/CameraChooseButton", "PerspectiveCamera.SwitchToCamera", "" }, new[] { "Camera Pivot/PerspUI/CameraDelButton", "PerspectiveCamera.EraseCamera", "" },
        new[] { "DataCore/Questionnaire/Popup/Panel/Content/StyleButton", "PopupChoiceButton.ButtonPressed", "" },
        new[] { "DataCore/ScriptPanel/PlayButton", "PlayScriptButton.RunScript", "DataCore/ScriptPanel" },
        new[] { "DataCore/Next", "ScriptSystemNewUI.NextButtonPressed", "DataCore" },   // the script's Next (showimagemedia waits on it)
        new[] { "DataCore/LevelControl/SoloButton", "LevelUIButton.SoloLevel", "" }, new[] { "DataCore/LevelControl/MuteButton", "LevelUIButton.MuteLevel", "" },
        new[] { "DataCore/PanelBase/CloseButton", "DynamicPanel.RemoveThis", ".." },
        new[] { "Camera Pivot/Main Camera/Canvas/Selection Panel/ListMenu/Panel/Content/StyleButton", "PopupMenuButton.ButtonPressed", "" },
        new[] { "DataCore/Toggles/Pins/List/MeasurementButton/Name", "PinButton.PinToggle", "" }, new[] { "DataCore/Toggles/Pins/List/EnumButton/Name", "PinButton.PinToggle", "" },
        new[] { "DataCore/PinThisButton", "PinThis.PinProperty", "" }, new[] { "DataCore/PinList/ScrollList/Interior/Row/InfoButton", "PinThis.UnpinProperty", "" },
        new[] { "Shortcuts/BindingUI/Models/Content/Row", "BehaviourModelButton.Toggle", "" },
        new[] { "DataCore/UIPlayList/VMButton", "UIPlayButton.Activate", "" },
        new[] { "DataCore/Toggles/Buttons/Search", "ToggleSet.ToggleTo", "DataCore/Toggles", "Search" },   // with its string argument
        new[] { "DataCore/Toggles/Buttons/Pins", "ToggleSet.ToggleTo", "DataCore/Toggles", "Pins" },
        new[] { "DataCore/Toggles/Buttons/Playback", "ToggleSet.ToggleTo", "DataCore/Toggles", "Playback" },
        new[] { "DataCore/PopupMenu/Panel/Content/StyleButton", "PopupMenuButton.ButtonPressed", "" },
        new[] { "DataCore/ContactPrefab/MessageButton", "CollabContactUI.MessageUser", ".." }, new[] { "DataCore/ContactPrefab/ShareButton", "CollabContactUI.ShareWithUser", ".." },
        new[] { "DataCore/TextChat/SendButton", "TextChatSession.SendChat", "DataCore/TextChat" }, new[] { "DataCore/TextChat/CloseButton", "TextChatSession.Close", "DataCore/TextChat" },
        new[] { "Camera Pivot/PerspUI/PopupConf/YesButton", "PopupConfirm.Commit", "UI/Feature Controls/Perspectives/PopupConf" },
        new[] { "Camera Pivot/PerspUI/PopupConf/NoButton", "PopupConfirm.Cancel", "UI/Feature Controls/Perspectives/PopupConf" },
        new[] { "Feature Controls/Display Mode/ModeList/Content/VMButton", "UIVMButton.Activate", "" },
        new[] { "Feature Controls/Display Mode/ModeList/Content/VMButton/Compare", "UIVMButton.Activate", "" },
        new[] { "Feature Controls/Display Mode/ModeList/Content/VMButton/Toggle", "UIVMButton.Toggle", ".." } };
    // Heights of the project's GUISkin styles the code sizes buttons by: style, fixedHeight.
    public static readonly string[][] SkinStyles = { new[] { "BubbleButton", "25" } };
    // Components left disabled in the scene: object path, component (the VR rig's camera without a headset); a path
    // alone: an object hidden in the scene (TimeControlUI's time editor and keypad, opened by its buttons).
    public static readonly string[][] Off = { new[] { "VR Camera Rig/VRCamera", "Camera" }, new[] { "DataCore/TimeEditor" }, new[] { "DataCore/Keypad" },
        new[] { "ServerBrowser/ConfigWindow" }, new[] { "Camera Pivot/PerspUI/PopupText" },
        new[] { "Camera Pivot/PerspUI/CameraChooseButton" }, new[] { "Camera Pivot/PerspUI/CameraDelButton" },
        new[] { "LShaft/LightShaft" }, new[] { "DataCore/LevelControl/SoloButton" }, new[] { "DataCore/LevelControl/MuteButton" },
        new[] { "DataCore/EditModeBase" }, new[] { "DataCore/PanelBase" }, new[] { "Camera Pivot/Main Camera/Canvas/Selection Panel/ListMenu" },
        new[] { "Shortcuts/BindingUI/Models/Content/Row" }, new[] { "Shortcuts/BindingUI/Models/Commands/Row" }, new[] { "Shortcuts/BindingUI" },   // F8 opens the binding editor
        new[] { "Shortcuts/BindingUI/Parameters/Result" }, new[] { "Shortcuts/BindingUI/Parameters/Content/text" }, new[] { "DataCore/FadeCanvas" }, new[] { "DataCore/UIPlayList/VMButton" },
        new[] { "Camera Pivot/Main Camera/Canvas/Selection Panel/Values/SinglePoint" }, new[] { "Camera Pivot/Main Camera/Canvas/Selection Panel/RelList/Scrollbar" },
        new[] { "Camera Pivot/Main Camera/Canvas/Selection Panel/Actions/Scrollbar" },
        new[] { "DataCore/PopupMenu" }, new[] { "DataCore/TextChat" }, new[] { "DataCore/IconToolbar/Icons" }, new[] { "DataCore/IconToolbar", "ChangeOverlay" }, new[] { "Camera Pivot/PerspUI/PopupConf" },
        new[] { "Feature Controls/Display Mode/ModeList/Content/VMButton" } };

    // The VR rig's SteamVR objects, there only with a headset (player command `vr on`): the rig root takes the VR
    // player (origin point, track-to-object); the right hand moves the rig (touchpad, grip), the left hand holds the
    // hand menu (VRUIPanel with its VRUI controller): menu item, focus canvas, handler ("Component.Method" on DataCore).
    public static readonly string[][] VRMenuItems = { new[] { "Display Mode", "VR Camera Rig/VRPanels/Display Mode", "" },
        new[] { "Time Control", "DataCore/SpanEditor", "TimeControlUI.ShowSpanEditor" } };
    // As SteamVR's Player prefab holds them, the camera (with VRSupport, which hands it to the code as VR.Cam) and the hands
    // share a node under the rig root: the builder looks for the VRNavigation beside the camera, and the rig root (the
    // camera's parent's parent) takes VRRestoreLost's scale, off until the builder starts it. The hand menu's canvas
    // has a CanvasScaler (VRUIRect sizes the cloned panels by its reference resolution).
    public static void BuildVRRig()
    {
        GameObject rig = Program.Resolve("VR Camera Rig"), objects = Program.Resolve("VR Camera Rig/SteamVRObjects"), cam = Program.Resolve("VR Camera Rig/SteamVRObjects/VRCamera");
        rig.AddComponent<Valve.VR.InteractionSystem.Player>();
        rig.AddComponent<VROriginPoint>().OriginScale = Vector3.one;
        rig.AddComponent<VRTrackToObject>();
        VRRestoreLost lost = rig.AddComponent<VRRestoreLost>(); Wire(lost); lost.enabled = false;
        cam.AddComponent<VRSupport>().Mode = VR.VRMode.steamvr;
        GameObject right = new GameObject("RightHand"), left = new GameObject("LeftHand"), panels = new GameObject("VRPanels");
        foreach (GameObject g in new[] { right, left }) g.transform.SetParent(objects.transform, false);
        panels.transform.SetParent(rig.transform, false);
        new GameObject("Display Mode", typeof(RectTransform)).transform.SetParent(panels.transform, false);
        panels.SetActive(false);
        var rh = right.AddComponent<Valve.VR.InteractionSystem.Hand>(); rh.startingHandType = Valve.VR.InteractionSystem.Hand.HandType.Right;
        var lh = left.AddComponent<Valve.VR.InteractionSystem.Hand>(); lh.startingHandType = Valve.VR.InteractionSystem.Hand.HandType.Left;
        rig.GetComponent<Valve.VR.InteractionSystem.Player>().hands = new[] { lh, rh };
        VRNavigation nav = right.AddComponent<VRNavigation>(); nav.Hand = rh; nav.ToMove = rig.transform; nav.RelativeCam = cam.GetComponent<Camera>();
        GameObject menu = new GameObject("VRUI", typeof(RectTransform)); menu.transform.SetParent(left.transform, false);
        VRUI ui = menu.AddComponent<VRUI>(); Wire(ui);
        VRUIPanel panel = left.AddComponent<VRUIPanel>(); Wire(panel);
        panel.VRUICanvas.AddComponent<Canvas>(); panel.VRUICanvas.AddComponent<UnityEngine.UI.CanvasScaler>();
        panel.currentHand = lh; panel.VRUIController = ui;
        foreach (string[] it in VRMenuItems)
        {
            var item = new VRUIPanel.VRUIItem { Name = it[0], FocusCanvas = Program.Resolve(it[1]), OnActivated = new UnityEngine.Events.UnityEvent() };
            if (it[2] != "") { string[] h = it[2].Split('.'); Component c = Core.GetComponent(Find(h[0])); item.OnActivated.AddListener(() => c.GetType().GetMethod(h[1]).Invoke(c, null)); }
            panel.Items.Add(item);
        }
        VRMenu vm = left.AddComponent<VRMenu>(); vm.Hand = lh; vm.UI = ui;
        cam.tag = "MainCamera"; cam.GetComponent<Camera>().enabled = true;   // SteamVR's camera (the main camera in VR) comes on with the headset
    }

    // The environment builder on DataCore: the scene chosen at start (player option --builder).
    public static string Builder = "OptimisedEnvBuild";
    // What else a builder's scene holds on DataCore: builder, components (EnvOnlyBuild places its object with DynamicObjectPlacement).
    public static readonly string[][] BuilderScenes = { new[] { "EnvOnlyBuild", "DynamicObjectPlacement" } };
    // Parts only a builder's scene holds: builder, path, components (DynamicObjectPlacement's four editor views, not shown).
    public static readonly string[][] BuilderParts = { new[] { "EnvOnlyBuild", "DataCore/EditorCameraParent/Top", "Camera" },
        new[] { "EnvOnlyBuild", "DataCore/EditorCameraParent/Front", "Camera" }, new[] { "EnvOnlyBuild", "DataCore/EditorCameraParent/Side", "Camera" },
        new[] { "EnvOnlyBuild", "DataCore/EditorCameraParent/Perspective", "Camera" },
        new[] { "DynamicEnvBuild", "DataCore/Centerpiece", "AngleAlpha" } };   // DynamicLayoutManager's centrepiece fades its pointers

    // The walk scene (player option --walk): the main camera walks (CameraAndMovement on the Standard Assets motor, inspector
    // defaults: it takes over from OrbitalCamera) and holds the IMGUI side menu, whose modules look for the walker there.
    public static bool Walk;
    public static readonly string[] WalkCamera = { "CharacterMotor", "CameraAndMovement" }, WalkWired = { "SideSlideMenu" };

    // Components on named objects, disabled and without inspector wiring: an unbuilt builder on "Environment" that the
    // data steps ask for asset ids (setdata, animatedata: it knows none, they find the asset by name).
    public static readonly string[][] Unwired = { new[] { "Environment", "OptimisedEnvBuild" } };

    // Objects the scene holds elsewhere than the tables build them (moved last; clicks name the new path): path, new parent
    // (a new root when missing), new name.
    // changecamera finds the scene's PerspectiveUI at the root "UI" under "Feature Controls" as "Perspectives".
    public static readonly string[][] Moves = { new[] { "Feature Controls", "UI", "Feature Controls" },
        new[] { "Camera Pivot/PerspUI", "UI/Feature Controls", "Perspectives" },
        new[] { "Camera Pivot", "Camera Rig", "Camera Pivot" }, new[] { "Grid", "Camera Rig", "Grid" },   // ShowGrid looks beside the camera's pivot
        new[] { "DataCore/FadeTo", "DataCore/FadeCanvas", "FadeTo" },   // ScriptSystemNewUI's fade image, on its own canvas
        // the play list's rows go in its scroll view; the play list sits in the toggle set (PlayUI toggles its parent's "Playback")
        new[] { "DataCore/UIPlayList/VMButton", "DataCore/UIPlayList/ScrollRect/Content", "VMButton" },
        new[] { "DataCore/UIPlayList/TimeFrameButton", "DataCore/UIPlayList/ScrollRect/Content", "TimeFrameButton" },
        new[] { "DataCore/UIPlayList", "DataCore/Toggles", "UIPlayList" },
        // RelationshipList's templates sit in its Region, whose other children (the rows) Clear destroys
        new[] { "DataCore/RelList/Header", "DataCore/RelList/Region", "Header" }, new[] { "DataCore/RelList/SubHeader", "DataCore/RelList/Region", "SubHeader" },
        new[] { "DataCore/RelList/Item", "DataCore/RelList/Region", "Item" },
        new[] { "VR Camera Rig/VRCamera", "VR Camera Rig/SteamVRObjects", "VRCamera" } };   // the VR camera two levels below the rig root (BuildVRRig)
    // ToggleSet's list as the inspector fills it: toggle set, name, panel (a UITransition), button (its Image); after the moves.
    public static readonly string[][] ToggleButtons = { new[] { "DataCore/Toggles", "Search", "DataCore/Toggles/Search", "DataCore/Toggles/Buttons/Search" },
        new[] { "DataCore/Toggles", "Pins", "DataCore/Toggles/Pins", "DataCore/Toggles/Buttons/Pins" },
        new[] { "DataCore/Toggles", "Playback", "DataCore/Toggles/UIPlayList", "DataCore/Toggles/Buttons/Playback" },
        new[] { "UI/Feature Controls", "Camera", "UI/Feature Controls/Perspectives", "UI/Feature Controls/CameraButton" },
        new[] { "UI/Feature Controls", "Display Mode", "UI/Feature Controls/Display Mode", "UI/Feature Controls/DisplayModeButton" } };

    public static List<string> Missing = new List<string>();
    public static GameObject Core, MainCamera;

    public static Type Find(string name)
    {
        return typeof(DataCore).Assembly.GetType(name) ?? typeof(DataCore).Assembly.GetTypes().FirstOrDefault(t => t.Name == name)
            ?? typeof(GameObject).Assembly.GetType("UnityEngine." + name)
            ?? typeof(GameObject).Assembly.GetType("UnityEngine.UI." + name);
    }

    static void AddAll(GameObject go, string[] names)
    {
        foreach (string n in names)
        {
            Type t = Find(n);
            if (t == null) { Missing.Add(go.name + ":" + n); continue; }
            if (go.GetComponent(t) == null && go.AddComponent(t) is Renderer r) r.sharedMaterial = new Material(Shader.Find("Standard"));   // with its material
        }
    }

    // What the inspector leaves in serialized fields left empty in src: "" strings, empty arrays and lists, new
    // [Serializable] objects; and, standing for the scene's wiring, a child object per unset GameObject, UI component,
    // GUISkin or texture field (a placeholder named after the field).
    // Script types (from src) whose unset fields get such a placeholder too, as the scene's UI objects.
    public static readonly string[] WiredScripts = { "PlayUI", "PerspectiveUI", "AssetBrowser", "PopupConfirm", "TimeshiftUI", "DisplayModeLegend" };
    // Texture fields that hold a colour scale in the scene (blue, low, to red, high); materials get a plain one.
    public static readonly string[] ScaleTextures = { "ScaleZeroBased", "ScaleZeroCenter", "ScaleDifferential", "DefaultScale", "DefaultDiffScale" };

    static void Wire(MonoBehaviour mb, int depth = 0)
    {
        foreach (FieldInfo f in mb.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
        {
            if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), true)) || f.IsDefined(typeof(NonSerializedAttribute), true)) continue;
            object v = f.GetValue(mb);
            if (v != null && !(v is UnityEngine.Object o && o == null)) continue;
            Type t = f.FieldType;
            Component single = typeof(Component).IsAssignableFrom(t) && Core != null ? Core.GetComponent(t) : null;
            if (single == null && t == typeof(Camera) && MainCamera != null) single = MainCamera.GetComponent<Camera>();
            if (single == null && t.Assembly == typeof(DataCore).Assembly && typeof(Component).IsAssignableFrom(t)) single = mb.GetComponent(t);   // a script beside it
            if (single != null) v = single;   // the inspector points at the one on DataCore (a camera field: the main camera)
            else if (t == typeof(string)) v = "";
            else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
            else if (!typeof(UnityEngine.Object).IsAssignableFrom(t) && t.IsClass && t.IsSerializable && t.GetConstructor(Type.EmptyTypes) != null) v = Activator.CreateInstance(t);
            else if (t == typeof(GUISkin))
            {
                GUISkin skin = ScriptableObject.CreateInstance<GUISkin>();
                foreach (string[] st in SkinStyles) skin.GetStyle(st[0]).fixedHeight = float.Parse(st[1]);
                v = skin;
            }
            else if ((t == typeof(Texture2D) || t == typeof(Texture)) && Array.IndexOf(ScaleTextures, f.Name) >= 0) v = Scale();
            else if (t == typeof(Texture2D) || t == typeof(Texture)) v = new Texture2D(2, 2) { name = f.Name };   // named as its field
            else if (t == typeof(Material)) v = new Material(Shader.Find("Standard"));
            else if (t == typeof(GameObject) || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract
                && (t.Assembly == typeof(GameObject).Assembly || (depth == 0 && Array.IndexOf(WiredScripts, t.Name) >= 0))))
            {
                Transform made = mb.transform.Find(f.Name);   // a part already there (Prefabs)
                GameObject g = made != null ? made.gameObject : new GameObject(f.Name, typeof(RectTransform));
                g.transform.SetParent(mb.transform, false);
                v = t == typeof(GameObject) ? g : (object)(g.GetComponent(t) ?? g.AddComponent(t));
                if (v is MonoBehaviour script) Wire(script, depth + 1);
            }
            else continue;
            f.SetValue(mb, v);
        }
    }

    static Texture2D Scale()
    {
        Texture2D s = new Texture2D(2, 1); s.wrapMode = TextureWrapMode.Clamp;
        s.SetPixel(0, 0, Color.blue); s.SetPixel(1, 0, Color.red); s.Apply();
        return s;
    }

    public static void Build()
    {
        Missing.Clear();
        foreach (string n in NamedObjects) new GameObject(n);
        new GameObject("EventSystem", typeof(EventSystem));
        // The camera comes first: DataCore.GetCore() falls back to it, and scripts' Awake may ask for Camera.main.
        List<GameObject> held = new List<GameObject>();
        foreach (string[] h in Holders) { GameObject g = new GameObject(h[0]); g.SetActive(false); held.Add(g); }
        MainCamera = new GameObject("Main Camera");
        MainCamera.transform.parent = held[0].transform;
        MainCamera.tag = "MainCamera";
        MainCamera.AddComponent<Camera>();
        MainCamera.transform.localPosition = new Vector3(0, 10, -20);
        // DataCore is kept alive across scene loads (its KeepAlive, set in the scene): a reload keeps the connection
        GameObject kept = GameObject.Find("DataCore");
        Core = kept != null ? kept : new GameObject("DataCore");
        if (kept == null)
        {
            Core.SetActive(false);   // components get their Awake once all are in place, as a scene load does
            AddAll(Core, CoreComponents.Select(n => n == "OptimisedEnvBuild" ? Builder : n)
                .Concat(BuilderScenes.Where(b => b[0] == Builder).SelectMany(b => b.Skip(1))).ToArray());
            Core.GetComponent<DataCore>().KeepAlive = true;
            foreach (string n in DisabledCore) if (Find(n) != null) ((Behaviour)Core.GetComponent(Find(n))).enabled = false;
        }
        MainCamera.SetActive(false);
        AddAll(MainCamera, CameraComponents);
        for (int i = 0; i < held.Count; i++) AddAll(held[i], Holders[i].Skip(1).ToArray());
        foreach (GameObject g in held.Concat(kept == null ? new[] { Core, MainCamera } : new[] { MainCamera }))
            foreach (MonoBehaviour mb in g.GetComponents<MonoBehaviour>()) Wire(mb);
        if (Walk) { AddAll(MainCamera, WalkWired); foreach (string n in WalkWired) Wire((MonoBehaviour)MainCamera.GetComponent(Find(n))); AddAll(MainCamera, WalkCamera);
            MainCamera.GetComponent<CameraAndMovement>().FlightMode = true; MainCamera.GetComponent<CharacterMotor>().movement.gravity = 0f; }   // it starts in flight (no floor before the site is built): LeftControl lands it
        foreach (string[] part in Parts.Concat(BuilderParts.Where(b => b[0] == Builder).Select(b => b.Skip(1).ToArray())))
        {
            string[] path = part[0].Split('/');
            if (kept != null && path[0] == "DataCore") continue;
            Transform t = (path[0] == "DataCore" ? Core : held.Concat(new[] { MainCamera }).FirstOrDefault(g => g.name == path[0]) ?? GameObject.Find(path[0])).transform;   // or a named object
            for (int i = 1; i < path.Length; i++)
            {
                Transform c = t.Find(path[i]);
                if (c == null) { c = new GameObject(path[i], typeof(RectTransform)).transform; c.SetParent(t, false); }
                t = c;
            }
            AddAll(t.gameObject, part.Skip(1).ToArray());
            foreach (MonoBehaviour mb in t.GetComponents<MonoBehaviour>()) Wire(mb, 1);
        }
        foreach (string[] l in Layout) Program.Resolve(l[0]).transform.localPosition = new Vector3(float.Parse(l[1]), float.Parse(l[2]), 0);
        if (Builder == "EnvOnlyBuild")   // the editor views are not shown: the main camera takes the pointer
        {
            foreach (Camera c in Core.transform.Find("EditorCameraParent").GetComponentsInChildren<Camera>(true)) c.rect = new Rect(0, 0, 0, 0);
            if (kept == null) Core.GetComponent<DynamicObjectPlacement>().ToPosition = null;   // nothing to place until the builder hands its object
        }
        foreach (string[] v in Views)
        {
            if (kept != null) break;
            Func<string, float[]> nums = x => x.Split(' ').Select(n => float.Parse(n, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            float[] r = nums(v[1]), p = nums(v[2]), at = nums(v[3]);
            Camera c = Program.Resolve(v[0]).GetComponent<Camera>();
            c.rect = new Rect(r[0], r[1], r[2], r[3]); c.orthographic = bool.Parse(v[4]);
            c.transform.position = new Vector3(p[0], p[1], p[2]); c.transform.LookAt(new Vector3(at[0], at[1], at[2]));
        }
        List<string> prefabs = new List<string>();
        foreach (string[] p in Prefabs)   // the prefab itself comes first in the table, its parts (paths below it) after it
        {
            if (prefabs.Count == 0 || !p[0].StartsWith(prefabs.Last() + "/")) prefabs.Add(p[0]);
            string[] path = p[0].Substring(prefabs.Last().Length).Split('/');
            Transform t = ((GameObject)Resources.Load(prefabs.Last())).transform;
            for (int i = 1; i < path.Length; i++)
            {
                Transform c = t.Find(path[i]);
                if (c == null) { c = new GameObject(path[i]).transform; c.SetParent(t, false); }
                t = c;
            }
            AddAll(t.gameObject, p.Skip(1).ToArray());
        }
        foreach (string p in prefabs)
            foreach (MonoBehaviour mb in ((GameObject)Resources.Load(p)).GetComponents<MonoBehaviour>()) Wire(mb, 1);
        foreach (string[] v in PrefabValues)
        {
            string[] f = v[1].Split('.');
            Component c = ((GameObject)Resources.Load(v[0])).GetComponent(Find(f[0]));
            PropertyInfo prop = c.GetType().GetProperty(f[1]);
            prop.SetValue(c, Convert.ChangeType(v[2], prop.PropertyType, System.Globalization.CultureInfo.InvariantCulture));
        }
        GameObject[] all = GameObject.AllSceneObjects();
        foreach (string[] l in Links)
        {
            string[] f = l[0].Split('.');
            foreach (GameObject g in all)
            {
                Component c = g.GetComponent(Find(f[0]));
                if (c == null) continue;
                FieldInfo field = c.GetType().GetField(f[1]);
                GameObject target = all.First(o => o.name == l[1]);
                field.SetValue(c, field.FieldType == typeof(GameObject) ? target : (object)target.GetComponent(field.FieldType));
            }
        }
        foreach (string[] val in Values)
        {
            string[] f = val[0].Split('.');
            foreach (GameObject g in all)
            {
                Component comp = g.GetComponent(Find(f[0]));
                if (comp == null) continue;
                FieldInfo field = comp.GetType().GetField(f[1]);
                field.SetValue(comp, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, val[1]) : field.FieldType == typeof(LayerMask)
                    ? (LayerMask)int.Parse(val[1]) : Convert.ChangeType(val[1], field.FieldType, System.Globalization.CultureInfo.InvariantCulture));
            }
        }
        foreach (string[] l in ObjectLinks)
        {
            if (kept != null && l[0].StartsWith("DataCore/")) continue;
            string[] f = l[1].Split('.');
            Component c = Program.Resolve(l[0]).GetComponent(Find(f[0]));
            FieldInfo field = c.GetType().GetField(f[1]);
            GameObject target = Program.Resolve(l[2]);
            field.SetValue(c, field.FieldType == typeof(GameObject) ? target : (object)target.GetComponent(field.FieldType));
        }
        foreach (string[] u in Unset)
        {
            if (kept != null && u[0].StartsWith("DataCore/")) continue;
            string[] f = u[1].Split('.');
            Component c = (u[0].StartsWith("Prefabs/") ? (GameObject)Resources.Load(u[0]) : Program.Resolve(u[0])).GetComponent(Find(f[0]));
            c.GetType().GetField(f[1]).SetValue(c, null);
        }
        foreach (string[] sp in Sprites)
        {
            if (kept != null && sp[0].StartsWith("DataCore/")) continue;
            string[] f = sp[1].Split('.');
            Component c = Program.Resolve(sp[0]).GetComponent(Find(f[0]));
            c.GetType().GetField(f[1]).SetValue(c, Sprite.Create(new Texture2D(2, 2) { name = f[1] }, new Rect(0, 0, 2, 2), Vector2.zero));
        }
        foreach (string[] k in Clicks)
        {
            if (kept != null && k[0].StartsWith("DataCore/")) continue;
            string[] path = k[0].Split('/'), m = k[1].Split('.');
            Transform t = Program.Resolve(path[0]).transform;
            for (int i = 1; i < path.Length; i++)
            {
                Transform c = t.Find(path[i]);
                if (c == null) { c = new GameObject(path[i], typeof(RectTransform)).transform; c.SetParent(t, false); }
                t = c;
            }
            InspectorClick click = t.gameObject.AddComponent<InspectorClick>();
            click.Target = k[2]; click.Script = m[0]; click.Method = m[1]; if (k.Length > 3) click.Arg = k[3];
        }
        foreach (string[] e in Edits)
        {
            if (kept != null && e[0].StartsWith("DataCore/")) continue;
            string[] m = e[1].Split('.');
            Component c = Program.Resolve(e[2]).GetComponent(Find(m[0]));
            Program.Resolve(e[0]).GetComponent<UnityEngine.UI.InputField>().onValueChanged.AddListener(s => c.GetType().GetMethod(m[1]).Invoke(c, new object[] { s }));
        }
        foreach (string[] o in Off) if (o.Length == 1) { if (kept == null || !o[0].StartsWith("DataCore/")) Program.Resolve(o[0]).SetActive(false); } else ((Behaviour)Program.Resolve(o[0]).GetComponent(Find(o[1]))).enabled = false;
        foreach (string[] u in Unwired) ((Behaviour)Program.Resolve(u[0]).AddComponent(Find(u[1]))).enabled = false;
        foreach (string[] m in Moves)
        {
            if (kept != null && m[0].StartsWith("DataCore/")) continue;
            GameObject g = Program.Resolve(m[0]);
            if (!GameObject.AllSceneObjects().Any(o => o.transform.parent == null && o.name == m[1].Split('/')[0])) new GameObject(m[1].Split('/')[0]);
            g.transform.SetParent(Program.Resolve(m[1]).transform, false); g.name = m[2];
        }
        foreach (IGrouping<string, string[]> set in ToggleButtons.GroupBy(t => t[0]))
        {
            if (kept != null && set.Key.StartsWith("DataCore")) continue;
            Program.Resolve(set.Key).GetComponent<ToggleSet>().Toggles = set.Select(t => new ToggleSet.ToggleButton { Name = t[1],
                UIElement = Program.Resolve(t[2]).GetComponent<UITransition>(), Img = Program.Resolve(t[3]).GetComponent<UnityEngine.UI.Image>() }).ToArray();
        }
        DataCore.Core = Core;    // both exist from the start in a loaded scene, whichever wakes first
        foreach (GameObject g in held) g.SetActive(true);
        MainCamera.SetActive(true);
        Core.SetActive(true);
        if (Missing.Count > 0) Debug.Log("Startup scene: not in the build yet: " + string.Join(", ", Missing));
    }
}
