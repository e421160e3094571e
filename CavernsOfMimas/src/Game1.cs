/*
 * Runs the whole game as one XNA Game subclass built around a state machine. Update switches on
 * m_gameState to a per-state method that returns the next state, and Draw switches on the same
 * field to the matching renderer. Level bytes are read from disk into m_memStorage and
 * deserialized into the back-end storage through ExposedFunctions. Each in-game update sends the
 * clicked target and a synthetic clock to the back end, then reads back the player position,
 * compass directions and dead objects. Counters such as m_ingameScreenOffset,
 * m_pregameviewOffsetY, m_quitTick and m_postTick are shared between update and draw methods and
 * drive the slide and fade transitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using BackEndXNA;

namespace CavernsOfMimas
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {

        #region member definitions
        /// <summary>
        /// The body is empty, so the many calls to this method scattered through the class have no
        /// effect on behaviour.
        /// </summary>
        private void Log()
        {
        }
        /// <summary>
        /// Update and Draw both switch on this value. Each per-state update method returns the
        /// state for the next frame, usually its own state until a click, key or back-end result
        /// moves it on.
        /// </summary>
        enum GameState
        {
            None,
            Intro1,
            GraphicsSelect,
            TitleScreen,
            PreGameStart,
            GameOn,
            GameOverScreen,
            SaveAndExit,
            GameCompleteScreen,
            Instructions,
            InGameQuit,
        }
        /// <summary>
        /// The order of the members matters: the code compares values with &gt; and &gt;=, so every
        /// member after SimpleShaders takes the render-target lighting path. SuperHighEndShaders
        /// can't be picked from the menu bands and is only reached through the final else branch
        /// when effects are loaded.
        /// </summary>
        enum GfxQuality
        {
            NoShaders,
            SimpleShaders,
            MediumShaders,
            HighEndShaders,
            SuperHighEndShaders,
        }

        /// <summary>
        /// When true, GraphicsSelect applies the current m_usingShaders without waiting for the
        /// picture to slide in and without needing a click. That method resets it to false once the
        /// choice is applied.
        /// </summary>
        bool m_optionSelected = false;
        GameState m_gameState;
        GraphicsDeviceManager graphics;
        /// <summary>
        /// Created in GraphicsSelect only for qualities above SimpleShaders, at back-buffer size.
        /// InGameGfxDraw binds them as targets 0 and 1 and then feeds them to the lighting effect
        /// as its colour and normal/height inputs.
        /// </summary>
        RenderTarget2D ShaderRenderTarget, ShaderRenderTarget2;
        Texture2D ShaderTexture;
        Texture2D ScreenNormalsAndHeight;
        bool m_playMusic = false;
        /// <summary>
        /// Sizes m_lightPositions. The effect is told LightCount = MaxLightCount - 1, so with 2
        /// only the first entry counts as a light.
        /// </summary>
        private const int MaxLightCount = 2;

        /// <summary>
        /// Caps how many lights AddLight records per frame. Any further lights in the same frame
        /// are dropped without notice.
        /// </summary>
        private const int MaxNormalLightCount = 30;

        Effect simpleShadeEffect;
        Effect singleRoundEffect;

        Song song;

        /// <summary>
        /// These texture lists are indexed by position, so the order of the Add calls in
        /// LoadContent defines which picture each index means.
        /// </summary>
        List<Texture2D> m_explosions = new List<Texture2D>();
        List<Texture2D> m_shots = new List<Texture2D>();

        List<Texture2D> m_ships = new List<Texture2D>();
        /// <summary>
        /// Parallel to m_ships index for index. DrawAllDeferred picks both lists with the same
        /// index, so the two must keep the same length and order.
        /// </summary>
        List<Texture2D> m_ships_BMP = new List<Texture2D>();

        /// <summary>
        /// Indices 0..63 hold ground tiles picked by map position, and the entries after them hold
        /// obstacle overlays. SwitchGroundTiles overwrites 0..63 in place, so this list must
        /// already have been filled by LoadContent.
        /// </summary>
        List<Texture2D> m_tiles = new List<Texture2D>();
        List<Texture2D> m_pushTiles = new List<Texture2D>();

        /// <summary>
        /// Parallel to m_tiles. The first 64 entries are all the same flat normal texture, and the
        /// rest line up with the obstacle overlays at the same indices.
        /// </summary>
        List<Texture2D> m_tiles_BMP = new List<Texture2D>();
        List<Texture2D> m_pushTiles_BMP = new List<Texture2D>();

        List<Texture2D> m_spinBonuses = new List<Texture2D>();
        /// <summary>
        /// Fixed layout relied on by DrawAllDeferred and DrawBoxItem: 0-9 power pictures, 10-12
        /// hearts, 13-16 speed, 17-20 the number pictures, 21 target and 22 homing.
        /// </summary>
        List<Texture2D> m_inventoryPictures = new List<Texture2D>();
        /// <summary>
        /// Fixed layout: 0 arrow, 1 exit shadow, 2 gem shadow, 3 play, 4 level box, 5 exit-game
        /// button, 6 instructions button, 7 title logo.
        /// </summary>
        List<Texture2D> m_startupPictures = new List<Texture2D>();
        Texture2D m_graphicsSelectTexture;
        Texture2D m_quitSign;
        Texture2D m_instructionsTexture;
        Texture2D m_noteTexture;
        Texture2D m_gfxTexture;
        Texture2D m_quickKeys;
        Texture2D m_backNormal;
        Texture2D m_tileTexture;
        Texture2D m_mousePointerTex;
        Texture2D m_inventoryBox;
        Texture2D m_gem;
        Texture2D m_exit;
        Texture2D m_door;
        Texture2D m_lifeCounter;
        Texture2D m_lifeCounterBorder;
        Texture2D m_skull;
        Texture2D m_compass;
        Texture2D m_pointer;
        SpriteFont spritefont1;
        /// <summary>
        /// Counts how many levels the player has advanced. It is applied modulo m_levelName.Count
        /// to choose the level file, so it can grow past the list size.
        /// </summary>
        int m_level = 0;
        /// <summary>
        /// Per-level living-object counts at the start and end of a level, used as a ratio by
        /// StarCount. All 32 slots start at 255, and stored values are truncated to a byte.
        /// </summary>
        byte[] m_endGameLiveCount = new byte[32];
        byte[] m_startGameLiveCount = new byte[32];

        bool m_shaderDataDisplay = false;

        /// <summary>
        /// Player world position, with the world Z axis kept in the Y component. The camera is
        /// centred on it every frame.
        /// </summary>
        Vector2 m_heroPos;
        /// <summary>
        /// Movement target passed to the back end on every update. It is snapped to the player's
        /// position when a level starts, so the ship doesn't head for a stale target.
        /// </summary>
        Vector2 m_heroEndPos;
        Vector2 m_mousePos;
        /// <summary>
        /// Unit vectors toward the closest key and the exit, refreshed on each in-game update. Only
        /// their X and Z parts position the compass markers.
        /// </summary>
        Vector3 m_keyDirection = new Vector3();
        Vector3 m_doorDirection = new Vector3();

        /// <summary>
        /// Handle to the back-end game state. Every ExposedFunctions call in the class receives it.
        /// </summary>
        PreAllocatedStorage m_backEndStorage;
        /// <summary>
        /// Raw level payload filled by LoadLevelToBuffer and deserialized by StartBufferedGame. The
        /// payload size read from the file header must fit in the 4 MiB array.
        /// </summary>
        byte[] m_memStorage;
        int m_memStorageSize;
        byte[] m_capsStorage;
        int m_capsStorageSize;
        List<string> m_levelName;
        DateTime m_gameStartTime;
        /// <summary>
        /// Game clock advanced by a fixed 50 per in-game update and handed to the back end divided
        /// by 100. Simulation time therefore moves 0.5 per update, whatever GameTime reports.
        /// </summary>
        double m_fakeTimer;

        /// <summary>
        /// Mouse button states from the previous update. They allow a press to be detected as its
        /// first frame, and a click as a release after a press.
        /// </summary>
        ButtonState previousLeftButtonState;
        ButtonState previousRightButtonState;
        /// <summary>
        /// Latches after a click on an inventory slot, so holding that same button down doesn't
        /// also steer the ship. It clears once the left button is released.
        /// </summary>
        bool m_previousSelectWasInventory;
        /// <summary>
        /// Left button state recorded on the previous update of the menu screens. These screens act
        /// on the release that follows a press.
        /// </summary>
        bool m_leftButtonPressed;
        KeyboardState m_oldKeyState;

        /// <summary>
        /// Grows by a fixed step on every in-game update. It is used as the hero's rotation angle
        /// and as a factor in the object spin pace.
        /// </summary>
        double m_spinAngle;
        int m_tick;
        /// <summary>
        /// Written while the in-game menus are drawn and read by the inventory hit test in
        /// InGameLoop. It stays zero until the first in-game draw.
        /// </summary>
        int m_invBoxWidth;
        /// <summary>
        /// Horizontal slide of the in-game view in pixels. Negative values push it off to the left,
        /// and zero means fully in place.
        /// </summary>
        int m_ingameScreenOffset;
        /// <summary>
        /// Vertical slide of the pre-level panel. It comes in from about -1.5 screen heights and
        /// stops near a quarter of the screen height.
        /// </summary>
        int m_pregameviewOffsetY;
        int m_preTick;
        /// <summary>
        /// Angle in radians driving the skull on the game-over screen. It runs from 0 up to pi, so
        /// the skull grows and then shrinks along a sine curve.
        /// </summary>
        double m_postTick;
        int m_instructionTick;
        /// <summary>
        /// Fade levels for the quit and instructions overlays. They rise by 20 per update while
        /// shown and fall by 20 while hidden, and the draw code divides them by 255 to get the
        /// fade.
        /// </summary>
        int m_quitTick;
        protected int m_introTick;
        /// <summary>
        /// Screen X of the centre of the graphics-selection picture as it slides in from the left.
        /// </summary>
        int m_tickPictureIntoScreen;

        int m_levelsPlayed;
        int m_requestedLevel;
        int m_lastTileId;
        int m_lastDefId;
        string m_editorText;
        int m_previousKeyState;
        int m_upDownState;
        int m_selectedInstance;

        /// <summary>
        /// Maps a dead object's instance id to its remaining scale in percent. Entries start at 100
        /// and drop by 3 per drawn frame until they are removed.
        /// </summary>
        SortedDictionary<int, int> m_deadObjectAnimMap = new SortedDictionary<int, int>();
        /// <summary>
        /// A used inventory item sliding out of its slot. It holds the slot, the picture id and a
        /// frame countdown starting at 50.
        /// </summary>
        class InvAnim
        {
            public InvAnim(int invPos, int defId, int countDown)
            {
                m_inventoryPos = invPos;
                m_defId = defId;
                m_countDown = countDown;
            }
            public int m_inventoryPos;
            public int m_defId;
            public int m_countDown;
        }
        List<InvAnim> m_animUsingInvObj = new List<InvAnim>();
        /// <summary>
        /// Per-slot fade-in progress from 0 to 500, stepped by 10 per frame. It is reset whenever
        /// the slot is empty or the item in it is used.
        /// </summary>
        double[] m_inventoryTickMemory = new double[32];

        SpriteBatch spriteBatch;

        /// <summary>
        /// One queued sprite. pos holds the screen centre with a size taken from the collision box,
        /// rotation is the computed spin, and vulnBits is only filled for definition ids 151..170.
        /// </summary>
        protected class DeferredDraw
        {
            public DeferredDraw(int a_instanceId, byte a_objectDefId, Rectangle a_pos, float a_rotation, byte a_vulnBits)
            {
                instanceId = a_instanceId;
                objectDefId = a_objectDefId;
                pos = a_pos;
                rotation = a_rotation;
                vulnBits = a_vulnBits;
            }
            public int instanceId;
            public byte objectDefId;
            public Rectangle pos;
            public float rotation;
            public byte vulnBits;
        }

        /// <summary>
        /// Tint applied to tiles and objects. Under NoShaders it copies m_ingameBaseColour so the
        /// level fade-in is done by tint alone; with shaders it stays white and the fade goes to
        /// the effect's FadeColor instead.
        /// </summary>
        Color m_ingameBaseColourWithoutShader = new Color(1f, 1f, 1f, 1f);
        /// <summary>
        /// Starts dark grey at each level start and is brightened by InGameDraw, which gives the
        /// fade-in when a level begins.
        /// </summary>
        Color m_ingameBaseColour = new Color(0.25f, 0.25f, 0.25f, 1f);
        GfxQuality m_usingShaders;

        Vector3[] m_lightPositions = new Vector3[MaxLightCount];

        Vector3[] m_normalLightPositions = new Vector3[MaxNormalLightCount];

        Vector4[] m_normalLightColours = new Vector4[MaxNormalLightCount];

        /// <summary>
        /// Used both to choose the graphics profile and to decide whether the two highest menu
        /// bands of the quality picture can be selected.
        /// </summary>
        protected bool IsHiDefAvailable()
        {
            return (GraphicsAdapter.DefaultAdapter.IsProfileSupported(GraphicsProfile.HiDef));
        }
        /// <summary>
        /// Returns the supported mode with the largest pixel area. With equal areas the first one
        /// found is kept, and it returns (0, 0) if the adapter reports no modes.
        /// </summary>
        protected Vector2 MaxResolution()
        {
            DisplayModeCollection collector = GraphicsAdapter.DefaultAdapter.SupportedDisplayModes;
            Vector2 maxRes = new Vector2(0f, 0f);
            foreach (DisplayMode a_mode in collector)
            {
                if ((a_mode.Height * a_mode.Width) > (maxRes.X * maxRes.Y))
                {
                    maxRes.X = a_mode.Width;
                    maxRes.Y = a_mode.Height;
                }
            }
            return maxRes;
        }
        /// <summary>
        /// Configures full screen at the largest display mode, with the HiDef profile when the
        /// adapter supports it. The default quality SimpleShaders only takes effect once
        /// GraphicsSelect has loaded the matching effect.
        /// </summary>
        public Game1()
        {
            Log();
            Vector2 maxRes = MaxResolution();
            Log();
            graphics = new GraphicsDeviceManager(this);
            //Full screen
            graphics.IsFullScreen = true;
            graphics.PreferredBackBufferHeight = (int)maxRes.Y;
            graphics.PreferredBackBufferWidth = (int)maxRes.X;
            graphics.PreferMultiSampling = false;
            graphics.GraphicsProfile = IsHiDefAvailable() ? GraphicsProfile.HiDef : GraphicsProfile.Reach;
            Log();
            m_usingShaders = GfxQuality.SimpleShaders;
            m_shaderDataDisplay = false;
            Log();
            Content.RootDirectory = "Content";
            m_backEndStorage = Alloc.CreateStorage();
            m_gameStartTime = DateTime.UtcNow;
            m_fakeTimer = 0.0;
            Log();
            m_gameState = GameState.None;
            // 4 MiB buffer for the raw level file. The other 4 MiB array is sized the same.
            m_memStorage = new byte[4194304];
            m_memStorageSize = 0;
            m_capsStorage = new byte[4194304];
            m_capsStorageSize = 0;
            Log();
            m_levelName = new List<string>();
            Log();
            // Every live-count slot starts at 255, and every inventory slot starts with its
            // fade-in not yet begun.
            for (int i = 0; i != 32; ++i)
            {
                m_endGameLiveCount[i] = 255;
                m_startGameLiveCount[i] = 255;
                m_inventoryTickMemory[i] = 0.0;
            }
            Log();
        }
        /// <summary>
        /// Reloads the 64 ground textures into m_tiles[0..63] in place. File numbers come from the
        /// row and column: for r = 2 and c = 3 the number is 1 + 2*8 + 1 = 18, giving
        /// "tiles/Mountain_Tile18_C3_R2". The tile set name is fixed here, so each call loads the
        /// same set.
        /// </summary>
        private void SwitchGroundTiles()
        {
            String tileSet = "Mountain_Tile";
            int count = 1;
            for (int r = 1; r != 8 + 1; ++r)
            {
                for (int c = 1; c != 8 + 1; ++c, ++count)
                {
                    String loadStr = "tiles/" + tileSet + (((r - 1) % 8) + ((c - 1) % 8) * 8 + 1) + "_C" + c + "_R" + r;
                    m_tiles[count - 1] = Content.Load<Texture2D>(loadStr);

                }
            }
        }
        /// <summary>
        /// Calls base.Initialize first, because in XNA that call runs LoadContent. That fills the
        /// texture lists that SwitchGroundTiles at the end overwrites, and gives a valid viewport
        /// for the offsets set below.
        /// </summary>
        protected override void Initialize()
        {
            Log();
            // Starting at -1 sends the load below to the else branch, and PreLevelGfxDisplay then
            // counts level 0 as newly started.
            m_levelsPlayed = -1;
            Log();
            m_mousePos = m_heroPos = Vector2.Zero;
            m_heroPos = new Vector2(0f, 0f);
            m_heroEndPos = new Vector2(0f, 0f);
            base.Initialize();

            ExposedFunctions.MockCode(m_backEndStorage, 0);
            Log();
            m_spinAngle = 0.0;
            m_tick = 0;
            m_previousSelectWasInventory = false;
            // Overrides the value LoadContent set during base.Initialize, so the view begins 1.5
            // screen widths off to the left.
            m_ingameScreenOffset = (int)-(graphics.GraphicsDevice.Viewport.Width*1.5f);
            m_pregameviewOffsetY = (int)-(graphics.GraphicsDevice.Viewport.Height * 1.5f);
            m_preTick = 0;
            m_postTick = 0;
            m_level = 0;
            m_ingameBaseColour = new Color(0.25f, 0.25f, 0.25f, 1f);
            m_editorText = "";
            ExposedFunctions.SetEditorMode(m_backEndStorage, 0);
            m_lastTileId = 0;
            m_lastDefId = 0;
            m_previousKeyState = 0;
            m_upDownState = 0;
            m_selectedInstance = 0;
            m_shaderDataDisplay = false;
            Log();
            // With a single entry in the list, every m_level % m_levelName.Count lookup selects
            // this same file.
            string levelArchiveDirectory = @"levels/";
            m_levelName.Add(levelArchiveDirectory+"level8.lvl");
            Log();
            if(m_levelsPlayed >= 0)
            {
                m_level = m_levelsPlayed;
                LoadLevelToBuffer(m_levelName[m_levelsPlayed % m_levelName.Count]);
            }
            else
            {
                LoadLevelToBuffer(m_levelName[0]);
            }
            // The level must be buffered before it is deserialized, so this call has to follow
            // LoadLevelToBuffer.
            StartBufferedGame();
            Log();

            SwitchGroundTiles();
        }

        /// <summary>
        /// Loads every texture. Each list's index layout follows the order of the Add calls below,
        /// so reordering them changes which picture each id draws.
        /// </summary>
        protected override void LoadContent()
        {
            Log();
            int count = 1;

            Log();
            spriteBatch = new SpriteBatch(GraphicsDevice);
            Log();

            m_tileTexture = Content.Load<Texture2D>("SpriteEffectsSample");
            Log();
            m_mousePointerTex = Content.Load<Texture2D>("cursor");
            Log();
            m_inventoryBox = Content.Load<Texture2D>("box");
            Log();
            m_gem = Content.Load<Texture2D>("gem");
            Log();
            m_exit = Content.Load<Texture2D>("exit");
            Log();
            m_door = Content.Load<Texture2D>("doorkeyhole3");
            Log();
            m_lifeCounter = Content.Load<Texture2D>("lifedisp");
            Log();
            m_lifeCounterBorder = Content.Load<Texture2D>("lifedispBorder");
            Log();
            m_skull = Content.Load<Texture2D>("skull");
            Log();
            m_compass = Content.Load<Texture2D>("compass");
            Log();
            m_pointer = Content.Load<Texture2D>("pointer");
            Log();

            m_explosions.Add(Content.Load<Texture2D>("explosions/explosion1"));
            Log();
            m_shots.Add(Content.Load<Texture2D>("shots/shot1"));
            Log();
            m_shots.Add(Content.Load<Texture2D>("shots/shot2"));
            Log();
            m_shots.Add(Content.Load<Texture2D>("shots/shot3"));
            Log();
            m_shots.Add(Content.Load<Texture2D>("shots/shot4"));
            Log();
            m_ships.Add(Content.Load<Texture2D>("ships/ship1t"));
            Log();
            m_ships.Add(Content.Load<Texture2D>("ships/ship2t"));
            Log();
            m_ships.Add(Content.Load<Texture2D>("ships/ship3at"));
            Log();
            m_ships.Add(Content.Load<Texture2D>("ships/ship3bt"));
            m_ships.Add(Content.Load<Texture2D>("ships/ship4t"));
            m_ships.Add(Content.Load<Texture2D>("ships/ship5t"));
            m_ships.Add(Content.Load<Texture2D>("ships/ship6t"));
            m_ships.Add(Content.Load<Texture2D>("ships/ship7at"));
            m_ships.Add(Content.Load<Texture2D>("ships/ship7t"));
            m_ships.Add(Content.Load<Texture2D>("ships/ship8at"));
            m_ships.Add(Content.Load<Texture2D>("ships/ship8t"));
            Log();
            m_ships_BMP.Add(Content.Load<Texture2D>("ships/ship1_bmp"));
            m_ships_BMP.Add(Content.Load<Texture2D>("ships/ship2_bmp"));
            m_ships_BMP.Add(Content.Load<Texture2D>("ships/ship3a_bmp"));
            m_ships_BMP.Add(Content.Load<Texture2D>("ships/ship3b_bmp"));
            m_ships_BMP.Add(Content.Load<Texture2D>("ships/ship4_bmp"));
            m_ships_BMP.Add(Content.Load<Texture2D>("ships/ship5_bmp"));
            m_ships_BMP.Add(Content.Load<Texture2D>("ships/ship6_bmp"));
            m_ships_BMP.Add(Content.Load<Texture2D>("ships/ship7a_bmp"));
            m_ships_BMP.Add(Content.Load<Texture2D>("ships/ship7_bmp"));
            m_ships_BMP.Add(Content.Load<Texture2D>("ships/ship8a_bmp"));
            m_ships_BMP.Add(Content.Load<Texture2D>("ships/ship8_bmp"));
            Log();
            m_spinBonuses.Add(Content.Load<Texture2D>("bonuses/spinnBonus"));
            m_spinBonuses.Add(Content.Load<Texture2D>("bonuses/badBonus"));
            Log();
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/power1"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/power2"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/power3"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/power4"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/power5"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/power6"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/power7"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/power8"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/power9"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/power10"));

            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/heartPlusBloodRed"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/heartSuperPlus"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/heartMinus"));

            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/speedUp1"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/speedUp2"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/speedDown"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/speedUp2"));

            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/one"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/two"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/four"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/eight"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/target"));
            m_inventoryPictures.Add(Content.Load<Texture2D>("inventory/homing"));
            Log();
            m_startupPictures.Add(Content.Load<Texture2D>("startleveldisplay/arrow"));
            m_startupPictures.Add(Content.Load<Texture2D>("startleveldisplay/exitShadow"));
            m_startupPictures.Add(Content.Load<Texture2D>("startleveldisplay/gemShadow"));
            m_startupPictures.Add(Content.Load<Texture2D>("startleveldisplay/play"));
            m_startupPictures.Add(Content.Load<Texture2D>("startleveldisplay/levelbox"));
            m_startupPictures.Add(Content.Load<Texture2D>("startleveldisplay/exitGame"));
            m_startupPictures.Add(Content.Load<Texture2D>("startleveldisplay/instructions"));

            m_startupPictures.Add(Content.Load<Texture2D>("titleLogo"));
            Log();
            // 8x8 grid of ground tiles added to indices 0..63 of m_tiles, using the same name
            // formula as SwitchGroundTiles.
            count = 1;
            for (int r = 1; r != 8 + 1; ++r)
            {
                for (int c = 1; c != 8 + 1; ++c, ++count)
                {
                    String loadStr = "tiles/Mountain_Tile" + (((r - 1) % 8) + ((c - 1) % 8) * 8 + 1) + "_C" + c + "_R" + r;
                    m_tiles.Add(Content.Load<Texture2D>(loadStr));

                }
            }
            Log();
            // Obstacle overlays at m_tiles[64..71]. DrawTileAtPos selects them as 64 + tile index
            // % 8.
            m_tiles.Add(Content.Load<Texture2D>("tiles/coneTs"));
            m_tiles.Add(Content.Load<Texture2D>("tiles/cubeTs"));
            m_tiles.Add(Content.Load<Texture2D>("tiles/cylinderTs"));
            m_tiles.Add(Content.Load<Texture2D>("tiles/mine1Ts"));
            m_tiles.Add(Content.Load<Texture2D>("tiles/dubbledomerust"));
            m_tiles.Add(Content.Load<Texture2D>("tiles/mine2Ts"));
            m_tiles.Add(Content.Load<Texture2D>("tiles/pyramidbridge"));
            m_tiles.Add(Content.Load<Texture2D>("tiles/TorusTs"));
            Log();
            // Indexed by tile index minus 2 in DrawTileAtPos, so floor tiles 2..9 map onto these
            // eight entries in this order.
            m_pushTiles.Add(Content.Load<Texture2D>("tiles/pushRight"));
            m_pushTiles.Add(Content.Load<Texture2D>("tiles/pushLeft"));
            m_pushTiles.Add(Content.Load<Texture2D>("tiles/pushDown"));
            m_pushTiles.Add(Content.Load<Texture2D>("tiles/pushUp"));

            m_pushTiles.Add(Content.Load<Texture2D>("tiles/arrowRight"));
            m_pushTiles.Add(Content.Load<Texture2D>("tiles/arrowLeft"));
            m_pushTiles.Add(Content.Load<Texture2D>("tiles/arrowUp"));
            m_pushTiles.Add(Content.Load<Texture2D>("tiles/arrowDown"));
            Log();
            // Adds 64 copies of the flat normal texture, so that m_tiles_BMP[64..] lines up with
            // the obstacle entries in m_tiles.
            count = 1;
            for (int r = 1; r != 8 + 1; ++r)
            {
                for (int c = 1; c != 8 + 1; ++c, ++count)
                {
                    String loadStr = "tiles/downNormal";
                    m_tiles_BMP.Add(Content.Load<Texture2D>(loadStr));

                }
            }
            m_backNormal = Content.Load<Texture2D>("tiles/downNormal");
            Log();
            m_tiles_BMP.Add(Content.Load<Texture2D>("tiles/cone_bmp1"));
            m_tiles_BMP.Add(Content.Load<Texture2D>("tiles/cube_bmp1"));
            m_tiles_BMP.Add(Content.Load<Texture2D>("tiles/cylinder_bmp1"));
            m_tiles_BMP.Add(Content.Load<Texture2D>("tiles/mine1_bmp1"));
            m_tiles_BMP.Add(Content.Load<Texture2D>("tiles/dubbledomerust_bmp1"));
            m_tiles_BMP.Add(Content.Load<Texture2D>("tiles/mine2_bmp1"));
            m_tiles_BMP.Add(Content.Load<Texture2D>("tiles/pyramidbridge_bmp1"));
            m_tiles_BMP.Add(Content.Load<Texture2D>("tiles/Torus_bmp1"));
            Log();
            // One flat normal map for each of the eight push tiles, so that both push lists have
            // the same count.
            m_pushTiles_BMP.Add(Content.Load<Texture2D>("tiles/downNormal"));
            m_pushTiles_BMP.Add(Content.Load<Texture2D>("tiles/downNormal"));
            m_pushTiles_BMP.Add(Content.Load<Texture2D>("tiles/downNormal"));
            m_pushTiles_BMP.Add(Content.Load<Texture2D>("tiles/downNormal"));

            m_pushTiles_BMP.Add(Content.Load<Texture2D>("tiles/downNormal"));
            m_pushTiles_BMP.Add(Content.Load<Texture2D>("tiles/downNormal"));
            m_pushTiles_BMP.Add(Content.Load<Texture2D>("tiles/downNormal"));
            m_pushTiles_BMP.Add(Content.Load<Texture2D>("tiles/downNormal"));
            Log();
            m_graphicsSelectTexture = Content.Load<Texture2D>("qualitySelection");
            m_quitSign = Content.Load<Texture2D>("quitSign");

            // The larger instructions picture is used only when the viewport is both taller than
            // 700 and wider than 1024 pixels.
            if( graphics.GraphicsDevice.Viewport.Height > 700 && 
                graphics.GraphicsDevice.Viewport.Width > 1024)
            {
                m_instructionsTexture = Content.Load<Texture2D>("helpInstructionsBIG");
            }
            else
            {
                m_instructionsTexture = Content.Load<Texture2D>("helpInstructions");
            }
            m_noteTexture = Content.Load<Texture2D>("note");
            m_gfxTexture = Content.Load<Texture2D>("gfx");
            m_quickKeys = Content.Load<Texture2D>("quickkeys");
            // Initialize sets this again to -1.5 widths right after base.Initialize returns, so
            // that later value is the one in effect.
            m_ingameScreenOffset = -graphics.GraphicsDevice.Viewport.Width;
            Log();
            // Music starts only when m_playMusic is true, and it then loops.
            if(m_playMusic)
            {
                MediaPlayer.Play(song);
                MediaPlayer.IsRepeating = true;
            }
            Log();
            spritefont1 = Content.Load<SpriteFont>("SpriteFont1");
        }

        protected override void UnloadContent()
        {

        }

        /// <summary>
        /// Clears the back end and the per-level local state before the next level is loaded. The
        /// back-end storage reset is why the level's end count has to be read before this is
        /// called.
        /// </summary>
        void ResetIngameState()
        {
            m_mousePos = Vector2.Zero;
            m_heroPos = new Vector2(0f, 0f);
            m_heroEndPos = new Vector2(0f, 0f);
            ExposedFunctions.ResetStorage(m_backEndStorage);
            ExposedFunctions.MockCode(m_backEndStorage, 0);
            m_spinAngle = 0.0;
            m_tick = 0;
            m_previousSelectWasInventory = false;
            m_gameStartTime = DateTime.UtcNow;
            m_fakeTimer = 0.0;
            for (int i = 0; i != 32; ++i)
            {
                m_inventoryTickMemory[i] = 0.0;
            }
            m_ingameBaseColour = new Color(0.25f, 0.25f, 0.25f, 1f);

            // Forgetting the old button states keeps a button held during the transition from
            // being read as a fresh press.
            previousLeftButtonState = ButtonState.Released;
            previousRightButtonState = ButtonState.Released;
        }
        /// <summary>
        /// Runs in two phases. First m_postTick climbs 0.01*pi per update up to pi (about 100
        /// updates) while the skull grows and shrinks; then the view slides right 50 pixels per
        /// update until it passes two screen widths. Finally the counters are reset and the current
        /// level is reloaded for a retry.
        /// </summary>
        private GameState GameOverUpdate(GameTime gameTime)
        {
            if (m_quitTick > 0)
            {
                m_quitTick -= 20;
            }
            if (m_postTick >= 3.14159265)
            {
                // For example, on a 1920-wide screen the view moves from 0 to 3840 in about 77
                // updates before the level reloads.
                if (m_ingameScreenOffset < graphics.GraphicsDevice.Viewport.Width*2)
                {
                    m_ingameScreenOffset += 50;
                }
                else
                {
                    m_postTick = 0;
                    m_preTick = 0;
                    m_ingameScreenOffset = (int)-(graphics.GraphicsDevice.Viewport.Width*1.5f);
                    m_pregameviewOffsetY = (int)-(graphics.GraphicsDevice.Viewport.Height * 1.5f);
                    for (int i = 0; i != 32; ++i)
                    {
                        m_inventoryTickMemory[i] = 0.0;
                    }
                    m_ingameBaseColour = new Color(0.25f, 0.25f, 0.25f, 1f);
                    // m_level is not incremented here, so the same level is replayed after a game
                    // over.
                    LoadLevelToBuffer(m_levelName[m_level % m_levelName.Count]);
                    StartBufferedGame();
                    return GameState.PreGameStart;
                }
            }
            else
            {
                m_postTick += 3.14159265 * 0.01;
            }
            return GameState.GameOverScreen;
        }
        /// <summary>
        /// Ends a level and moves to the next one. When storeState is true the living-object count
        /// is saved before ResetIngameState clears the back end; after that m_level is incremented
        /// and its file is buffered and deserialized.
        /// </summary>
        GameState StartPreGameStart( bool storeState )
        {
            m_preTick = 0;
            m_postTick = 0;
            m_ingameScreenOffset = (int)-(graphics.GraphicsDevice.Viewport.Width*1.5f);
            m_pregameviewOffsetY = (int)-(graphics.GraphicsDevice.Viewport.Height * 1.5f);
            if (storeState)
            {
                m_endGameLiveCount[(m_level)%(m_levelName.Count)] = (byte)ExposedFunctions.GetLivingObjectCount(m_backEndStorage);
            }
            ResetIngameState();
            ++m_level;
            LoadLevelToBuffer(m_levelName[m_level % m_levelName.Count]);
            StartBufferedGame();
            return GameState.PreGameStart;
        }
        /// <summary>
        /// Slides the finished view left by 50 pixels per update. Once it is at or beyond -1.5
        /// screen widths, it advances to the next level and saves the end count.
        /// </summary>
        private GameState GameCompleteUpdate(GameTime gameTime)
        {
            if (m_ingameScreenOffset > (int)-(graphics.GraphicsDevice.Viewport.Width*1.5))
            {
                m_ingameScreenOffset -= 50;
            }
            else
            {
                return StartPreGameStart( true );
            }
            return GameState.GameCompleteScreen;
        }
        private void GameCompleteScreen(GameTime gameTime)
        {
            InGameGfxDraw(gameTime);
        }
        /// <summary>
        /// Skull size is its texture width times sin(m_postTick), for example a 128-pixel skull at
        /// pi/2 is drawn 128 wide. It is skipped while 2 pixels or smaller, and the centre origin
        /// keeps it centred on the screen as it grows.
        /// </summary>
        private void GameOverDisplay(GameTime gameTime)
        {
            int skullWidth = (int)(m_skull.Width * Math.Sin(m_postTick));
            InGameGfxDraw(gameTime);
            if (skullWidth > 2)
            {
                spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone );
                spriteBatch.Draw(m_skull, new Rectangle(graphics.GraphicsDevice.Viewport.Width / 2, graphics.GraphicsDevice.Viewport.Height / 2  , skullWidth, skullWidth),
                    null, Color.White, 0, new Vector2(m_skull.Width / 2, m_skull.Height / 2), SpriteEffects.None, 0f);
                spriteBatch.End();
            }
        }
        /// <summary>
        /// Runs the pre-level panel. It slides the world view in and then drops the panel, reads
        /// clicks on the bottom menu strip and lets Enter start play. The world itself only
        /// advances for the first two updates.
        /// </summary>
        private GameState PreLevelStart(GameTime gameTime)
        {
            MouseState mouseState = Mouse.GetState();
            m_mousePos = new Vector2(mouseState.X, mouseState.Y);

            if( m_instructionTick > 0 )
            {
                m_instructionTick -= 20;
            }
            if (m_quitTick > 0) // fade out exit option
            {
                m_quitTick -= 20;
            }
            
            // The two slides run one after the other: first the game view moves in horizontally,
            // and only once it reaches zero does the panel start moving down.
            if (m_ingameScreenOffset < 0) // fade in of game view
            {
                m_ingameScreenOffset += 50;
            }
            else if (m_pregameviewOffsetY < graphics.GraphicsDevice.Viewport.Height / 4) // fade in of buttons after screen is in place
            {
                m_pregameviewOffsetY += MaxNormalLightCount;
            }
            
            // Steps of 50 can overshoot. For example, a 1366-wide screen starts at -2049 and
            // reaches +1 after 41 steps, which is then clamped to 0.
            if (m_ingameScreenOffset > 0 ) // make sure that action doesn;t start before fade in is compleate
            {
                m_ingameScreenOffset = 0;
            }

            

            // Clicks are only handled once the panel has reached the top of the screen or beyond.
            if (m_pregameviewOffsetY >= 0)
            {
                if (  mouseState.LeftButton == ButtonState.Released &&
                    previousLeftButtonState == ButtonState.Pressed )
                {
                    // Menu

                    int menuSliceWidth = graphics.GraphicsDevice.Viewport.Width / 5;
                    // The strip starts half a play-button height above the bottom edge and is cut
                    // into five slices of width/5. From left to right they lead to the quit
                    // prompt, graphics selection, instructions, nothing, and play. On a 1920-wide
                    // screen each slice is 384 pixels wide, so X = 800 falls in the instructions
                    // slice.
                    int menuSliceStart = graphics.GraphicsDevice.Viewport.Height - m_startupPictures[3].Height / 2;
                    if (m_mousePos.Y > menuSliceStart)
                    {
                        if (m_mousePos.X < menuSliceWidth)
                        {
                            // Clearing the stored state keeps this release from being read as a
                            // click again when the quit prompt returns here.
                            previousLeftButtonState = ButtonState.Released;
                            return GameState.SaveAndExit;
                        }
                        else if (m_mousePos.X >= menuSliceWidth && m_mousePos.X < menuSliceWidth * 2)
                        {
                            m_leftButtonPressed = false;
                            return GameState.Intro1;
                        }
                        else if (m_mousePos.X >= menuSliceWidth * 2 && m_mousePos.X < menuSliceWidth * 3)
                        {
                            m_instructionTick = 0;
                            m_leftButtonPressed = false;

                            return GameState.Instructions;
                        }
                        else if (m_mousePos.X >= menuSliceWidth * 3 && m_mousePos.X < menuSliceWidth * 4)
                        {
                        }
                        else if (m_mousePos.X >= menuSliceWidth * 4)
                        {
                            return GameState.GameOn;
                        }
                    }
                    
                    // Menu
                    
                }
                // The previous button state is only recorded while the panel is in place, so a
                // press made during the slide can still register as a click on its release.
                previousLeftButtonState = mouseState.LeftButton;
            }

            // Enter starts play at once, even while the panel is still sliding.
            KeyboardState state = Keyboard.GetState();
            if (state.IsKeyDown(Keys.Enter))
            {
                return GameState.GameOn;
            }

            // InGameLoop runs only while m_preTick is 0 or 1. This lets the back end place the
            // hero and fill the compass data, then leaves the world still while the menu is shown;
            // its returned state is discarded.
            if (m_preTick < 2)
            {
                InGameLoop(gameTime);
            }
            m_preTick++;
            return GameState.PreGameStart;
        }

        /// <summary>
        /// Rates a played level by the share of living objects left at its end. Below 0.25 gives 3
        /// and below 0.5 gives 2, otherwise 1; unplayed levels give 0. For example, start 40 and
        /// end 8 gives 0.2, so 3. A start of zero produces infinity or NaN, which fails both tests
        /// and gives 1.
        /// </summary>
        private int StarCount(int level)
        {
            if (level >= m_levelsPlayed)
            {
                return 0;
            }
            int start = m_startGameLiveCount[level];
            double end = m_endGameLiveCount[level];
            end /= start;
            if (end < 0.25)
            {
                return 3;
            }
            else if (end < 0.50)
            {
                return 2;
            }
            return 1;
        }
        /// <summary>
        /// Draws the pre-level panel: title logo, collected gems, exit hint and the blinking menu
        /// strip. The first time a new level is shown, it also records that level's starting object
        /// count and reloads the ground tiles.
        /// </summary>
        private void PreLevelGfxDisplay(GameTime gameTime)
        {
            int keyCount = ExposedFunctions.GetGameEndKeyCount(m_backEndStorage);

            if (m_level > m_levelsPlayed)
            {
                m_levelsPlayed = m_level;
                // The start count is stored at m_level % 25.
                m_startGameLiveCount[(m_level)%25] = (byte)ExposedFunctions.GetLivingObjectCount(m_backEndStorage);
                SwitchGroundTiles();
            }
            // Selects one 33-pixel frame from a ten-frame strip, advancing one frame every second
            // pre-tick.
            Rectangle arrowDirection = new Rectangle((m_preTick / 2 % 10) * 33, 0, 33, 33);

            spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone );
            // The logo is centred horizontally, and the panel's vertical offset places its bottom
            // edge just above the panel.
            spriteBatch.Draw(m_startupPictures[7], new Rectangle(graphics.GraphicsDevice.Viewport.Width / 2,
                                                                m_pregameviewOffsetY - m_startupPictures[7].Height + graphics.GraphicsDevice.Viewport.Height / 80,
                                                                m_startupPictures[7].Width,
                                                                m_startupPictures[7].Height),
                    null, Color.White, 0, new Vector2(m_startupPictures[7].Width / 2, 0), SpriteEffects.None, 0f);
            
            Texture2D textureInUse = m_startupPictures[4];
            int boxTextureWidth = (3 * textureInUse.Width) / 4;
            int boxTextureHeight = (3 * textureInUse.Height) / 4;
            // Reset to -1 on every draw.
            m_requestedLevel = -1;
            int xOffset = 0;
            int levelBoxWidth = graphics.GraphicsDevice.Viewport.Width / 5;
            int levelBoxHeight = graphics.GraphicsDevice.Viewport.Height / 6;

            // The gem and exit group starts two fifths of the way across the screen and moves down
            // with the panel.
            xOffset = (2 * graphics.GraphicsDevice.Viewport.Width)/5;
            int yOffset = m_pregameviewOffsetY;

            //=============================

            // Collected gems display
            for (int count = 0; count != keyCount; ++count )
            {
                // Gems are laid out in rows of three with 3 pixels of spacing, so the fifth gem
                // (count 4) goes in row 1, column 1.
                int y = count / 3;
                int x = count % 3;
                int gemYpos = yOffset + y * (m_gem.Height + 3);
                int gemXpos = xOffset + x * (m_gem.Width + 3);

                spriteBatch.Draw(m_startupPictures[2], new Rectangle(gemXpos, gemYpos, m_startupPictures[2].Width, m_startupPictures[2].Height), Color.White);
                spriteBatch.Draw(m_gem, new Rectangle(gemXpos, gemYpos, m_gem.Width, m_gem.Height), Color.White);
                
            }
            // next level
            spriteBatch.Draw(m_startupPictures[0], new Rectangle(  xOffset + m_gem.Width*3,  // start drawing from x offset + three gem sprites
                                                                   yOffset + m_gem.Height + 3,   // start drawing below first two gems
                                                                   m_startupPictures[0].Width, 
                                                                   m_startupPictures[0].Height), Color.White );

            spriteBatch.Draw(m_startupPictures[1], new Rectangle(   xOffset + m_gem.Width * 3 + m_startupPictures[0].Width + 10,  // start drawing from x offset + three gem sprites + left arrow texture + padding offset
                                                                    yOffset + m_gem.Height + 3,   // start drawing below first two gems
                                                                    m_startupPictures[1].Width,
                                                                    m_startupPictures[1].Height), Color.White);

            

            // exit graphics
            spriteBatch.Draw(m_exit, new Rectangle(  xOffset + m_gem.Width * 3 + m_startupPictures[0].Width + 10,  // start drawing from x offset + three gem sprites + left arrow texture + padding offset
                                                                    yOffset + m_gem.Height + 3,   // start drawing below first two gems
                                                                    m_exit.Width,
                                                                    m_exit.Height), Color.White);

            //=============================
            if (m_pregameviewOffsetY >= graphics.GraphicsDevice.Viewport.Height / 4)
            {
                int menuY = graphics.GraphicsDevice.Viewport.Height - m_startupPictures[3].Height / 2;
                // All buttons are drawn unless the mouse is over their slice. The hovered button
                // is only drawn while m_preTick % 40 is under 20, which makes it blink.
                bool contLevelPlayPossible = true;
                bool cntSetupPossible = true;
                bool startLevelPossible = true;
                bool exitGamePossible = true;

                int menuSliceWidth = graphics.GraphicsDevice.Viewport.Width / 5;
                int menuSliceStart = graphics.GraphicsDevice.Viewport.Height - m_startupPictures[3].Height / 2;
                if (m_mousePos.Y > menuSliceStart)
                {
                    if (m_mousePos.X < menuSliceWidth) // Highlight/Blink 1. range
                    {
                        contLevelPlayPossible = (m_preTick % 40) < 20;
                    }
                    else if (m_mousePos.X >= menuSliceWidth && m_mousePos.X < menuSliceWidth * 2) // Highlight/Blink 2. range
                    {
                        cntSetupPossible = (m_preTick % 40) < 20;
                    }
                    else if (m_mousePos.X >= menuSliceWidth * 2 && m_mousePos.X < menuSliceWidth * 3) // Highlight/Blink 3. range
                    {
                        startLevelPossible = (m_preTick % 40) < 20;
                    }
                    else if (m_mousePos.X >= menuSliceWidth * 3 && m_mousePos.X < menuSliceWidth * 4) // Highlight/Blink 4. range
                    {
                    }
                    else if (m_mousePos.X >= menuSliceWidth * 4) // Highlight/Blink 5. range
                    {
                        exitGamePossible = (m_preTick % 40) < 20;
                    }
                }

                // Buttons are drawn at half their texture size. If a slice is no wider than that,
                // the box shrinks to the slice width with no offset; otherwise it sits a quarter
                // slice in with an origin of half the box. For example, a 384-pixel slice and a
                // 200-pixel half width give boxx 96, boxw 200 and transx 100.
                int by = graphics.GraphicsDevice.Viewport.Height - m_startupPictures[3].Height / 2;
                int height = m_startupPictures[3].Height / 2;
                int width = m_startupPictures[3].Width / 2;
                int boxx = menuSliceWidth <= width ? 0 :menuSliceWidth /4;
                int boxw = menuSliceWidth < width ? menuSliceWidth : width;
                int transx = menuSliceWidth <= width ? 0 : boxw / 2;

                if (contLevelPlayPossible)
                {
                    spriteBatch.Draw(m_startupPictures[5],
                        new Rectangle(boxx, by, boxw, height),
                        null, Color.White, 0, new Vector2(transx, 0), SpriteEffects.None, 0f);
                }
                if (cntSetupPossible)
                {
                    // The second slice uses the graphics-settings picture, matching the return to
                    // graphics selection in PreLevelStart. The fourth slice draws nothing.
                    spriteBatch.Draw(m_gfxTexture,
                        new Rectangle(boxx + menuSliceWidth, by, boxw, height),
                        null, Color.White, 0, new Vector2(transx, 0), SpriteEffects.None, 0f);
                }
                if (startLevelPossible)
                {
                    spriteBatch.Draw(m_startupPictures[6],
                        new Rectangle(boxx + menuSliceWidth * 2, by, boxw, height),
                        null, Color.White, 0, new Vector2(transx, 0), SpriteEffects.None, 0f);
                }
                if (exitGamePossible)
                {
                    spriteBatch.Draw(m_startupPictures[3],
                        new Rectangle(boxx + menuSliceWidth * 4, by, boxw, height),
                        null, Color.White, 0, new Vector2(transx, 0), SpriteEffects.None, 0f);
                }
            }
            // The cursor is the last draw in the batch, so it appears over the panel.
            ShowMouseCursorAt(spriteBatch, m_mousePos);
            spriteBatch.End();
        }
        private void PreLevelGraphicsDisplay(GameTime gameTime)
        {
            InGameGfxDraw(gameTime);
            PreLevelGfxDisplay(gameTime);
        }

        /// <summary>
        /// Accepts only files that begin with the bytes "V1.00" followed by a zero byte. The next
        /// four bytes are read as a little-endian length, for example 10 02 00 00 gives 0x210 =
        /// 528, and that many bytes are read into m_memStorage. If the header doesn't match, the
        /// buffer and its size are left as they were.
        /// </summary>
        void LoadLevelToBuffer(string filename)
        {
            FileStream levelInputStream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read );
            if(levelInputStream.ReadByte() == 'V' &&
                levelInputStream.ReadByte() == '1' &&
                levelInputStream.ReadByte() == '.' &&
                levelInputStream.ReadByte() == '0' &&
                levelInputStream.ReadByte() == '0' &&
                levelInputStream.ReadByte() == 0)
            {
                m_memStorageSize = (levelInputStream.ReadByte() & 0xFF);
                m_memStorageSize += (levelInputStream.ReadByte() & 0xFF)<< 8;
                m_memStorageSize += (levelInputStream.ReadByte() & 0xFF)<< 16;
                m_memStorageSize += (levelInputStream.ReadByte() & 0xFF)<< 24;

                levelInputStream.Read(m_memStorage,0, m_memStorageSize);
            }
            levelInputStream.Close();
            levelInputStream.Dispose();
        }
        /// <summary>
        /// Deserializes the whole buffer into the back end, then sets both the hero position and
        /// the movement target to player 1's position, with world Z placed in Y.
        /// </summary>
        void StartBufferedGame()
        {
            ExposedFunctions.DeSerializeAll(m_backEndStorage, m_memStorage);

            m_heroEndPos.X = m_heroPos.X = ExposedFunctions.GetPlayerPosX(m_backEndStorage, 1);
            m_heroEndPos.Y = m_heroPos.Y = ExposedFunctions.GetPlayerPosZ(m_backEndStorage, 1);
        }
        /// <summary>
        /// A returned instance id of 0 means the slot is empty. The picture id is read before the
        /// item is used, so the slide-out animation still has a picture after the slot changes.
        /// Only when the back end returns 1 is the slot's fade restarted and a 50-frame animation
        /// queued.
        /// </summary>
        bool UseInventoryItem(int inventoryId)
        {
            int invInstanceId = ExposedFunctions.GetInventoryItemId(m_backEndStorage, 1, inventoryId);
            if (invInstanceId != 0)
            {
                int positionId = ExposedFunctions.GetInventoryPictureIdFromInstance(m_backEndStorage, invInstanceId);
                if (ExposedFunctions.UseInventoryObjectOnPlayer(m_backEndStorage, inventoryId) == 1)
                {
                    m_inventoryTickMemory[inventoryId] = 0;
                    m_animUsingInvObj.Add(new InvAnim(inventoryId, positionId, 50));
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Maps 1-9 and 0 to slots 0-9, and Q, W, E, R, T and Y to slots 10-15. Keys only fire when
        /// the whole keyboard state differs from the last update, and then every key held at that
        /// moment fires. So holding 1 while pressing 2 uses slot 0 again as well as slot 1.
        /// </summary>
        void QuickKeys()
        {
            KeyboardState state = Keyboard.GetState();
            if (state != m_oldKeyState)
            {
                if (state.IsKeyDown(Keys.D1))
                {
                    UseInventoryItem(0);
                }
                if (state.IsKeyDown(Keys.D2))
                {
                    UseInventoryItem(1);
                }
                if (state.IsKeyDown(Keys.D3))
                {
                    UseInventoryItem(2);
                }
                if (state.IsKeyDown(Keys.D4))
                {
                    UseInventoryItem(3);
                }
                if (state.IsKeyDown(Keys.D5))
                {
                    UseInventoryItem(4);
                }
                if (state.IsKeyDown(Keys.D6))
                {
                    UseInventoryItem(5);
                }
                if (state.IsKeyDown(Keys.D7))
                {
                    UseInventoryItem(6);
                }
                if (state.IsKeyDown(Keys.D8))
                {
                    UseInventoryItem(7);
                }
                if (state.IsKeyDown(Keys.D9))
                {
                    UseInventoryItem(8);
                }
                if (state.IsKeyDown(Keys.D0))
                {
                    UseInventoryItem(9);
                }
                if (state.IsKeyDown(Keys.Q))
                {
                    UseInventoryItem(10);
                }
                if (state.IsKeyDown(Keys.W))
                {
                    UseInventoryItem(11);
                }
                if (state.IsKeyDown(Keys.E))
                {
                    UseInventoryItem(12);
                }
                if (state.IsKeyDown(Keys.R))
                {
                    UseInventoryItem(13);
                }
                if (state.IsKeyDown(Keys.T))
                {
                    UseInventoryItem(14);
                }
                if (state.IsKeyDown(Keys.Y))
                {
                    UseInventoryItem(15);
                }
            }
            m_oldKeyState = state;
        }
        /// <summary>
        /// Runs one simulation step. It reads mouse and keyboard, maybe uses an inventory item or
        /// sets a new target, advances the synthetic clock, updates the back end, and reads back
        /// positions, directions and deaths. It then returns GameOn, or a quit, game-over or
        /// level-complete state.
        /// </summary>
        private GameState InGameLoop(GameTime gameTime)
        {
            m_spinAngle += 0.031415296;
            MouseState mouseState = Mouse.GetState();
            m_mousePos = new Vector2(mouseState.X, mouseState.Y);

            // Holding the left button steers every update, but the right button only counts on the
            // first update of its press.
            bool hasPressedRightThisLoop = (mouseState.RightButton == ButtonState.Pressed) && (previousRightButtonState == ButtonState.Released);


            // Player 1's shoot flag is set to 1 on every update, before any input is read.
            ExposedFunctions.SetPlayerShoot(m_backEndStorage, 1, 1);

            if(m_previousSelectWasInventory && mouseState.LeftButton == ButtonState.Released)
            {
                m_previousSelectWasInventory = false;
            }

            if (m_quitTick > 0) // remove quit option
            {
                m_quitTick -= 20;
            }

            QuickKeys();

            bool setHeroTarget = false;
            if (mouseState.LeftButton == ButtonState.Pressed || hasPressedRightThisLoop)
            {
                // Clicks on the first row or column of pixels, or outside the viewport, are
                // ignored.
                if ((mouseState.X > 0) &&
                    (mouseState.X < graphics.GraphicsDevice.Viewport.Width) &&
                    (mouseState.Y > 0) &&
                    (mouseState.Y < graphics.GraphicsDevice.Viewport.Height))
                {
                    // The inventory column is m_invBoxWidth wide and 16 boxes tall, and it reacts
                    // only to a fresh left press. With 48-pixel boxes, a click at Y = 100 gives
                    // slot 100 / 48 = 2.
                    if(mouseState.X < m_invBoxWidth && 
                        mouseState.Y < m_invBoxWidth * 16 &&
                        previousLeftButtonState == ButtonState.Released)
                    {
                        int yId = (mouseState.Y / m_invBoxWidth);
                        UseInventoryItem(yId);
                        m_previousSelectWasInventory = true;
                    }
                    else if (!m_previousSelectWasInventory)
                    {
                        // The target is the hero position plus the click's offset from the screen
                        // centre. For example, on a 1920x1080 screen with the hero at (500, 300),
                        // a click at (1060, 540) targets (600, 300).
                        setHeroTarget = true;
                        float xPos = m_heroPos.X + (mouseState.X - graphics.GraphicsDevice.Viewport.Width * 0.5f);
                        float zPos = m_heroPos.Y + (mouseState.Y - graphics.GraphicsDevice.Viewport.Height * 0.5f);
                        ExposedFunctions.ToggleAllObjectsSelectionAtPoint(m_backEndStorage, xPos, zPos);
                        m_heroEndPos.X = m_heroPos.X + mouseState.X - graphics.GraphicsDevice.Viewport.Width / 2;
                        m_heroEndPos.Y = m_heroPos.Y + mouseState.Y - graphics.GraphicsDevice.Viewport.Height / 2;
                        if (hasPressedRightThisLoop)
                        {
                            ExposedFunctions.SetPlayerShoot(m_backEndStorage, 1, 1);
                        }
                        m_previousSelectWasInventory = false;
                    }
                }
            }

            KeyboardState state = Keyboard.GetState();

            // Escape returns before the back end is updated, and before the button states of this
            // update are stored.
            if (state.IsKeyDown(Keys.Escape))
            {
                m_leftButtonPressed = false;
                return GameState.InGameQuit;
            }
            previousRightButtonState = mouseState.RightButton;
            previousLeftButtonState = mouseState.LeftButton;

            // For example, after 10 updates m_fakeTimer is 500, so the back end receives 5.0.
            m_fakeTimer += 50.0;

            ExposedFunctions.SetCurrentTime(m_backEndStorage, m_fakeTimer / 100.0);
            // The last argument is 1 only on updates where a new target was set. Otherwise the
            // back end receives the old target with a 0 flag.
            ExposedFunctions.UpdateGameState(m_backEndStorage, m_heroEndPos.X, 0f, m_heroEndPos.Y, (setHeroTarget) ? 1 : 0);
            
            
            m_heroPos.X = ExposedFunctions.GetPlayerPosX(m_backEndStorage, 1);
            m_heroPos.Y = ExposedFunctions.GetPlayerPosZ(m_backEndStorage, 1);
            m_keyDirection.X = ExposedFunctions.GetClosestKeyX(m_backEndStorage, 1);
            m_keyDirection.Y = ExposedFunctions.GetClosestKeyY(m_backEndStorage, 1);
            m_keyDirection.Z = ExposedFunctions.GetClosestKeyZ(m_backEndStorage, 1);
            m_keyDirection.Normalize();
            m_doorDirection.X = ExposedFunctions.GetExitDoorDirX(m_backEndStorage, 1);
            m_doorDirection.Y = ExposedFunctions.GetExitDoorDirY(m_backEndStorage, 1);
            m_doorDirection.Z = ExposedFunctions.GetExitDoorDirZ(m_backEndStorage, 1);
            m_doorDirection.Normalize();
            
            // Every object the back end reports as dead this update gets a scale of 100, which
            // restarts its animation if one is already running.
            int deadObjectCount = ExposedFunctions.DeadObjectCount(m_backEndStorage);
            for (int i = 0; i != deadObjectCount; ++i)
            {
                int deadInstanceId = ExposedFunctions.GetDeadObjectInstanceId(m_backEndStorage, i);
                m_deadObjectAnimMap[deadInstanceId] = 100;
            }
            m_tick++;

            // The gamepad Back button ends the current attempt as a game over.
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
            {
                return GameState.GameOverScreen;
            }
            // Game over is checked first, so if the back end reports both game over and
            // completion, the game-over path is taken.
            if (ExposedFunctions.IsGameOver(m_backEndStorage) == 1)
            {
                return GameState.GameOverScreen;
            }
            if (ExposedFunctions.IsGameComplete(m_backEndStorage) == 1)
            {
                return GameState.GameCompleteScreen;
            }
            return GameState.GameOn;
        }
        /// <summary>
        /// Puts the selection picture one picture width off the left edge and goes straight to
        /// graphics selection, where DrawGraphicsSelect slides it in.
        /// </summary>
        private GameState IntroScreen()
        {
            m_tickPictureIntoScreen = -m_graphicsSelectTexture.Width;
            return GameState.GraphicsSelect;
        }
        /// <summary>
        /// Fades in the quit sign and waits for a release following a press inside it. A release on
        /// the left half calls Exit, and one on the right half goes back to the pre-level panel.
        /// Anywhere else keeps the prompt open.
        /// </summary>
        private GameState QuittingTime()
        {
            if (m_quitTick < 255)
            {
                m_quitTick += 20;
            }

            MouseState mouseState = Mouse.GetState();

            int halfWidth = graphics.GraphicsDevice.Viewport.Width / 2;
            int halfQuitSignWidth = m_quitSign.Width / 2;
            int halfHeight = graphics.GraphicsDevice.Viewport.Height / 2;
            int halfQuitSignHeight = m_quitSign.Height / 2;

            if(m_leftButtonPressed &&
                mouseState.LeftButton == ButtonState.Released &&
                mouseState.Y > halfHeight - halfQuitSignHeight &&
                mouseState.Y < halfHeight + halfQuitSignHeight )
            {
                if (mouseState.X > halfWidth - halfQuitSignWidth &&
                    mouseState.X < halfWidth)
                {
                    int lvlPlayed = m_levelsPlayed;
                    Exit();
                }
                if (mouseState.X > halfWidth &&
                    mouseState.X < halfWidth + halfQuitSignWidth)
                {
                    m_leftButtonPressed = false;
                    return GameState.PreGameStart;
                }
            }
            // The state is recorded after the checks, so on the next update a release is compared
            // against this frame's press.
            m_leftButtonPressed = mouseState.LeftButton == ButtonState.Pressed;
            
            return GameState.SaveAndExit;
        }
        /// <summary>
        /// Any left-button release that follows a press returns to the pre-level panel. The fade
        /// goes up in steps of 20 and stops at 260, the first value at or above 255; Color clamps
        /// the resulting fade above 1.
        /// </summary>
        private GameState Instructions()
        {
            MouseState mouseState = Mouse.GetState();
            if (m_leftButtonPressed && mouseState.LeftButton == ButtonState.Released)
            {
                m_leftButtonPressed = false;
                previousLeftButtonState = ButtonState.Released;
                return GameState.PreGameStart;
            }
            m_leftButtonPressed = mouseState.LeftButton == ButtonState.Pressed;

            if (m_instructionTick < 255)
            {
                m_instructionTick += 20;
            }
            return GameState.Instructions;
        }
        /// <summary>
        /// Same sign and hit test as QuittingTime, but for the in-game quit prompt. The left half
        /// ends the attempt through the game-over screen, which reloads the level, and the right
        /// half resumes play.
        /// </summary>
        private GameState InGameQuittingTime()
        {
            if (m_quitTick < 255)
            {
                m_quitTick += 20;
            }

            MouseState mouseState = Mouse.GetState();

            int halfWidth = graphics.GraphicsDevice.Viewport.Width / 2;
            int halfQuitSignWidth = m_quitSign.Width / 2;
            int halfHeight = graphics.GraphicsDevice.Viewport.Height / 2;
            int halfQuitSignHeight = m_quitSign.Height / 2;

            if (m_leftButtonPressed && 
                mouseState.LeftButton == ButtonState.Released &&
                mouseState.Y > halfHeight - halfQuitSignHeight &&
                mouseState.Y < halfHeight + halfQuitSignHeight )
            {
                if (mouseState.X > halfWidth - halfQuitSignWidth &&
                    mouseState.X < halfWidth)
                {
                    return GameState.GameOverScreen;
                }
                if (mouseState.X > halfWidth &&
                    mouseState.X < halfWidth + halfQuitSignWidth)
                {
                    m_leftButtonPressed = false;
                    return GameState.GameOn;
                }
            }
            m_leftButtonPressed = mouseState.LeftButton == ButtonState.Pressed;

            return GameState.InGameQuit;
        }
        /// <summary>
        /// Ignores input until the picture's centre reaches mid-screen. After that a click release
        /// within 106 pixels either side of the centre picks a quality from fixed pixel bands. The
        /// lower two bands are only accepted with HiDef, and a click outside every band changes
        /// nothing.
        /// </summary>
        private GameState GraphicsSelect()
        {
            if (m_tickPictureIntoScreen < graphics.GraphicsDevice.Viewport.Width/2 && !m_optionSelected)
            {
                return GameState.GraphicsSelect;
            }
            MouseState mouseState = Mouse.GetState();

            const int toBoxWidth = 212/2;
            if (m_leftButtonPressed &&
                mouseState.LeftButton == ButtonState.Released || m_optionSelected)
            {
                bool graphicsSelected = false;
                int halfWidth = graphics.GraphicsDevice.Viewport.Width / 2;
                int xLowestOption = halfWidth - toBoxWidth;
                int xHighestOption = halfWidth + toBoxWidth;
                if (mouseState.X >= xLowestOption && mouseState.X <= xHighestOption && !m_optionSelected)
                {
                    if (mouseState.Y >= 144 && mouseState.Y <= 206)
                    {
                        m_usingShaders = GfxQuality.NoShaders;
                        graphicsSelected = true;
                    }
                    if (mouseState.Y >= 211 && mouseState.Y <= 273)
                    {
                        m_usingShaders = GfxQuality.SimpleShaders;
                        graphicsSelected = true;
                    }
                    if (IsHiDefAvailable())
                    {
                        if (mouseState.Y >= 277 && mouseState.Y <= 340)
                        {
                            m_usingShaders = GfxQuality.MediumShaders;
                            graphicsSelected = true;
                        }
                        if (mouseState.Y >= 343 && mouseState.Y <= 407)
                        {
                            m_usingShaders = GfxQuality.HighEndShaders;
                            graphicsSelected = true;
                        }
                    }
                }
                // Applying a quality loads the matching effects. NoShaders sets both effects to
                // null, which makes DrawMulti fall back to plain draws; SimpleShaders loads only
                // the per-sprite effect; the higher qualities load both effects and set lightLevel
                // to 2, 3 or 4.
                if (graphicsSelected || m_optionSelected)
                {
                    m_optionSelected = false;
                    m_leftButtonPressed = false;
                    previousLeftButtonState = ButtonState.Released;
                    if (m_usingShaders == GfxQuality.NoShaders)
                    {
                        simpleShadeEffect = null;
                        singleRoundEffect = null;
                    }
                    else if (m_usingShaders == GfxQuality.SimpleShaders)
                    {
                        simpleShadeEffect = null;
                        singleRoundEffect = Content.Load<Effect>("Shaders/simpleShadeEffect");
                    }
                    else if (m_usingShaders == GfxQuality.MediumShaders)
                    {
                        simpleShadeEffect = Content.Load<Effect>("../HiDefGameContent/superHiDefShadeEffect");
                        singleRoundEffect = Content.Load<Effect>("../HiDefGameContent/MultiTextureMultiTarget");
                        simpleShadeEffect.Parameters["lightLevel"].SetValue(2);
                    }
                    else if (m_usingShaders == GfxQuality.HighEndShaders)
                    {
                        simpleShadeEffect = Content.Load<Effect>("../HiDefGameContent/superHiDefShadeEffect");
                        singleRoundEffect = Content.Load<Effect>("../HiDefGameContent/MultiTextureMultiTarget");
                        simpleShadeEffect.Parameters["lightLevel"].SetValue(3);
                    }
                    else
                    {
                        simpleShadeEffect = Content.Load<Effect>("../HiDefGameContent/superHiDefShadeEffect");
                        singleRoundEffect = Content.Load<Effect>("../HiDefGameContent/MultiTextureMultiTarget");
                        simpleShadeEffect.Parameters["lightLevel"].SetValue(4);
                    }
                    
                    // Qualities that use the full-screen lighting pass need a white tint, two
                    // back-buffer-sized targets, and a projection in pixel coordinates on both
                    // effects. The targets and textures of an earlier choice are released first.
                    if(m_usingShaders > GfxQuality.SimpleShaders)
                    {
                        m_ingameBaseColourWithoutShader = new Color(1f, 1f, 1f, 1f);
                        ShaderRenderTarget?.Dispose();
                        ShaderRenderTarget2?.Dispose();
                        ShaderTexture?.Dispose();
                        ScreenNormalsAndHeight?.Dispose();
                        ShaderRenderTarget = new RenderTarget2D(graphics.GraphicsDevice, graphics.GraphicsDevice.PresentationParameters.BackBufferWidth, graphics.GraphicsDevice.PresentationParameters.BackBufferHeight, false,
                            graphics.GraphicsDevice.PresentationParameters.BackBufferFormat, graphics.GraphicsDevice.PresentationParameters.DepthStencilFormat);

                        ShaderRenderTarget2 = new RenderTarget2D(graphics.GraphicsDevice, graphics.GraphicsDevice.PresentationParameters.BackBufferWidth, graphics.GraphicsDevice.PresentationParameters.BackBufferHeight, false,
                            graphics.GraphicsDevice.PresentationParameters.BackBufferFormat, graphics.GraphicsDevice.PresentationParameters.DepthStencilFormat);

                        ShaderTexture = new Texture2D(base.GraphicsDevice, ShaderRenderTarget.Width, ShaderRenderTarget.Height, false, ShaderRenderTarget.Format);
                        ScreenNormalsAndHeight = new Texture2D(base.GraphicsDevice, ShaderRenderTarget2.Width, ShaderRenderTarget2.Height, false, ShaderRenderTarget2.Format);
                        Viewport viewport = base.GraphicsDevice.Viewport;
                        // Maps pixel (0, 0) to the top-left of the screen and (width, height) to
                        // the bottom-right, with Y pointing down as in SpriteBatch.
                        Matrix projection = Matrix.CreateOrthographicOffCenter(0f, (float)viewport.Width, (float)viewport.Height, 0f, 0f, 1f);

                        // Shifts by half a pixel so texels line up with pixels under the Direct3D
                        // 9 rasterisation rules that XNA uses.
                        Matrix halfPixelOffset = Matrix.CreateTranslation(-0.5f, -0.5f, 0f);
                        if (simpleShadeEffect != null)
                        {
                            simpleShadeEffect.Parameters["MatrixTransform"].SetValue(halfPixelOffset * projection);
                        }
                        if (singleRoundEffect != null)
                        {
                            singleRoundEffect.Parameters["MatrixTransform"].SetValue(halfPixelOffset * projection);
                        }
                    }
                    return GameState.TitleScreen;
                }
            }
            
            m_leftButtonPressed = mouseState.LeftButton == ButtonState.Pressed;
            return GameState.GraphicsSelect;
        }

        // Allows the game to run logic such as updating the world,
        // checking for collisions, gathering input, and playing audio.
        protected override void Update(GameTime gameTime)
        {
            // TitleScreen lasts only a single update before moving on to the pre-level panel. The
            // default case keeps the current state.
            switch (m_gameState)
            {
                case GameState.None:
                    {
                        m_gameState = GameState.Intro1;
                        break;
                    }
                case GameState.Intro1:
                    {
                        m_gameState = IntroScreen();
                        break;
                    }
                case GameState.Instructions:
                    {
                        m_gameState = Instructions();
                        break;
                    }
                case GameState.GraphicsSelect:
                    {
                        m_gameState = GraphicsSelect();
                        break;
                    }
                case GameState.TitleScreen:
                    {
                        m_gameState = GameState.PreGameStart;
                        break;
                    }
                case GameState.PreGameStart:
                    {
                        m_gameState = PreLevelStart(gameTime);
                        break;
                    }
                case GameState.GameOn:
                    {
                        m_gameState = InGameLoop(gameTime);
                        break;
                    }
                case GameState.GameOverScreen:
                    {
                        m_gameState = GameOverUpdate( gameTime );
                        break;
                    }
                case GameState.GameCompleteScreen:
                    {
                        m_gameState = GameCompleteUpdate(gameTime);
                        break;
                    }
                case GameState.SaveAndExit:
                    {
                        m_gameState = QuittingTime();
                        break;
                    }
                case GameState.InGameQuit:
                    {
                        m_gameState = InGameQuittingTime();
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Column offset in the m_tileTexture atlas. For example, with a 512-wide atlas and
        /// 64-pixel tiles there are 8 tiles per row, so index 10 gives x = 2 * 64 = 128.
        /// </summary>
        protected int GetTileIndexXOffset(int a_tileIndex, int a_tileWidth)
        {
            int tilesInRow = m_tileTexture.Width / a_tileWidth;
            int x = a_tileIndex % tilesInRow;
            return (x * a_tileWidth);
        }
        /// <summary>
        /// Row offset in the same atlas. Index 10 with 8 tiles per row gives row 1, so y is one
        /// tile height.
        /// </summary>
        protected int GetTileIndexYOffset(int a_tileIndex, int a_tileWidth, int a_tileHeight)
        {
            int tilesInRow = m_tileTexture.Width / a_tileWidth;
            int y = a_tileIndex / tilesInRow;
            return (y * a_tileHeight);
        }

        /// <summary>
        /// The hero is always drawn at the screen centre, shifted by the slide offset, at half its
        /// texture size and rotated by m_spinAngle.
        /// </summary>
        protected void DrawHero()
        {
            if (m_shaderDataDisplay)
            {
                return;
            }
            float xPos = graphics.GraphicsDevice.Viewport.Width/2 + m_ingameScreenOffset;
            float yPos = graphics.GraphicsDevice.Viewport.Height/2;
            Texture2D shipTexture = m_ships[0];
            float heroRotation = (float)m_spinAngle;
            DrawMulti(shipTexture, m_backNormal, new Rectangle(
                (int)xPos, 
                (int)yPos, 
                shipTexture.Width / 2, 
                shipTexture.Height / 2), null, Color.White, heroRotation, new Vector2(shipTexture.Width / 2, shipTexture.Height / 2), SpriteEffects.None, 0f);
        }
        /// <summary>
        /// Queues an object for drawing. Its screen position is the world position minus the hero
        /// position plus half the viewport and the slide offset, and its size comes from the
        /// back-end collision box. Spin direction alternates with instance id parity, and the spin
        /// pace grows with m_spinAngle and the definition id.
        /// </summary>
        protected void DrawObjectInstance(ObjectInstance a_instance, List<DeferredDraw> a_drawList)
        {
            MovementValues mov = Axs.Movement(a_instance);
            Vector pos = Axs.Pos(mov);
            int spinState = a_instance.m_flags;
            float spinDirection = ((a_instance.m_instanceId % 2) == 0) ? 1.0f : -1.0f;
            float spinPace = spinDirection * (float)(0.1 * m_spinAngle * (4 + a_instance.m_objectDefId % 10));
            float xPos = m_ingameScreenOffset + pos.m_x - m_heroPos.X + graphics.GraphicsDevice.Viewport.Width / 2;
            float yPos = pos.m_z - m_heroPos.Y + graphics.GraphicsDevice.Viewport.Height / 2;
            Vector collBox = new Vector();
            ExposedFunctions.GetObjectCollissionBox(m_backEndStorage, a_instance.m_instanceId, collBox);
            byte vulnBits = (a_instance.m_objectDefId > 150 && a_instance.m_objectDefId < 171)?ExposedFunctions.VulnerabilityBits(m_backEndStorage, a_instance.m_instanceId):(byte)0;
            a_drawList.Add(new DeferredDraw(a_instance.m_instanceId, (byte)a_instance.m_objectDefId, new Rectangle((int)xPos, (int)yPos, (int)collBox.m_x, (int)collBox.m_z), spinPace, vulnBits));
        }
        /// <summary>
        /// Queues the last chosen definition id at a fixed 64x64 box at (128, 64), with instance id
        /// -1.
        /// </summary>
        protected void DrawEditorObjectInstance(List<DeferredDraw> a_drawList)
        {
            float xPos = 128;
            float yPos = 64;
            Vector collBox = new Vector();
            collBox.m_x = 64;
            collBox.m_z = 64;
            a_drawList.Add(new DeferredDraw(-1, (byte)m_lastDefId, new Rectangle((int)xPos, (int)yPos, (int)collBox.m_x, (int)collBox.m_z),0f,0));
        }
        /// <summary>
        /// Draws each queued object using texture rules based on its definition id, and registers
        /// lights for gems, bonuses and ships. It must run inside the Immediate batch with the
        /// effect, because DrawMulti changes effect parameters per sprite.
        /// </summary>
        protected void DrawAllDeferred(List<DeferredDraw> a_drawList)
        {
            foreach (DeferredDraw a_drawRef in a_drawList)
            {
                Rectangle? sourceRect = null;
                Texture2D texture = null;

                Texture2D fillerTexture = m_backNormal;
                int textureTranslationX = 0,
                    textureTranslationY = 0;

                int defId = a_drawRef.objectDefId;
                {
                    // Fixed ids: 171 is the gem, 172 draws nothing, 173 is the exit, and 174 to
                    // 177 all use the door texture. The rest are split into ranges in the default
                    // case.
                    switch (defId)
                    {
                        case 172:
                            {
                                break;
                            }
                        case 171:
                            {
                                AddLight(new Vector3((float)a_drawRef.pos.X, 0.5f, (float)a_drawRef.pos.Y), Color.BlueViolet);
                                texture = m_gem;
                                textureTranslationX = texture.Width / 2;
                                textureTranslationY = texture.Height / 2;
                                a_drawRef.rotation = 0f;
                            }
                            break;
                        case 173:
                            {
                                texture = m_exit;
                                textureTranslationX = texture.Width / 2;
                                textureTranslationY = texture.Height / 2;
                                a_drawRef.rotation = 0f;
                                break;
                            }
                        case 174:
                            {
                                texture = m_door;
                                textureTranslationX = texture.Width / 2;
                                textureTranslationY = texture.Height / 2;
                                a_drawRef.rotation = 0f;
                                break;
                            }
                        case 175:
                            {
                                texture = m_door;
                                textureTranslationX = texture.Width / 2;
                                textureTranslationY = texture.Height / 2;
                                a_drawRef.rotation = 0f;
                                break;
                            }
                        case 176:
                            {
                                texture = m_door;
                                textureTranslationX = texture.Width / 2;
                                textureTranslationY = texture.Height / 2;
                                a_drawRef.rotation = 0f;
                                break;
                            }
                        case 177:
                            {
                                texture = m_door;
                                textureTranslationX = texture.Width / 2;
                                textureTranslationY = texture.Height / 2;
                                a_drawRef.rotation = 0f;
                                break;
                            }
                        default:
                            {
                                // Range split: 10 and below is an explosion, 11..40 a shot, 41..70
                                // an inventory picture, 71..150 an animated bonus, and everything
                                // else a ship.
                                if (defId > 10)
                                {
                                    if (defId > 40)
                                    {
                                        if (defId > 40 && defId < 71)
                                        {
                                            // For example, id 53 gives (53 - 41) % 10 = 2, the
                                            // third power picture.
                                            texture = m_inventoryPictures[(defId - 41) % 10];
                                            textureTranslationX = texture.Width / 2;
                                            textureTranslationY = texture.Height / 2;
                                        }
                                        else if (defId > 70 && defId < 151)
                                        {
                                            AddLight(new Vector3((float)a_drawRef.pos.X, 0.5f, (float)a_drawRef.pos.Y), Color.Blue);
                                            // Bonuses animate through a ten-frame strip of
                                            // 33-pixel frames, one frame every two ticks. At
                                            // m_tick 7 that is frame 3, at source X = 99. Only
                                            // 146, the bonus that takes life, uses the bad strip.
                                            sourceRect = new Rectangle((m_tick / 2 % 10) * 33, 0, 33, 33);
                                            texture = ((defId != 146) ? m_spinBonuses[0] : m_spinBonuses[1]);
                                            a_drawRef.rotation = 0;
                                            textureTranslationX = 16;
                                            textureTranslationY = 16;
                                        }
                                        else
                                        {
                                            AddLight(new Vector3((float)a_drawRef.pos.X, 0.5f, (float)a_drawRef.pos.Y), Color.DarkCyan);
                                            // For example, id 160 gives 160 % 11 = 6 with the 11
                                            // ships loaded, and the same index picks the matching
                                            // normal map.
                                            texture = m_ships[defId%m_ships.Count];
                                            fillerTexture = m_ships_BMP[defId % m_ships.Count];
                                            textureTranslationX = texture.Width / 2;
                                            textureTranslationY = texture.Height / 2;
                                        }
                                    }
                                    else
                                    {
                                        texture = m_shots[defId % m_shots.Count];
                                        textureTranslationX = texture.Width / 2;
                                        textureTranslationY = texture.Height / 2;
                                    }
                                }
                                else
                                {
                                    texture = m_explosions[0];
                                    textureTranslationX = texture.Width / 2;
                                    textureTranslationY = texture.Height / 2;
                                }
                                break;
                            }
                    }
                }
                if (texture != null)
                {
                    // Every textured object is drawn with rotation 0, so the spin pace computed in
                    // DrawObjectInstance is not applied.
                    a_drawRef.rotation = 0f;
                    DrawMulti(texture, fillerTexture, a_drawRef.pos,sourceRect, m_ingameBaseColourWithoutShader, a_drawRef.rotation, new Vector2((float)textureTranslationX, (float)textureTranslationY), SpriteEffects.None, 0f);

                    // Gems and exits get a pointer above them that bobs 20 pixels up and down
                    // around 65 pixels above the object. The instance id offsets the phase, so
                    // separate objects bob out of step.
                    if (defId == 171 /*gem*/ || defId == 173 /*exit*/)
                    {
                        int yPos = (int)(a_drawRef.pos.Y + 20*Math.Sin(a_drawRef.instanceId + m_tick / 10.0))-65;

                        DrawMulti(m_pointer, m_backNormal, new Rectangle(a_drawRef.pos.X - 22, yPos, m_pointer.Width / 3, m_pointer.Height / 3), null, Color.White, 0, new Vector2(0, 0), SpriteEffects.None, 0f);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the back end's per-tile linked list of object instances, starting from the
        /// tile's head id and ending when a link id of 0 is reached.
        /// </summary>
        protected void DrawObjectListForTile(int a_x, int a_y, List<DeferredDraw> a_drawList)
        {
            int nr = ExposedFunctions.GetTileObjectInstanceLinkId(m_backEndStorage,a_x, a_y);
            while (nr != 0)
            {
                DrawObjectInstance(ExposedFunctions.GetObjectInst(m_backEndStorage, nr), a_drawList);
                nr = ExposedFunctions.GetObjectInstLink_LinkId(m_backEndStorage, nr);
            }
        }
        /// <summary>
        /// Only the low 7 bits are kept as the tile number, so for example 0x85 reads as 5.
        /// </summary>
        protected int GetTile(int a_x, int a_y)
        {
            int tileNo = ExposedFunctions.GetTileNo(m_backEndStorage, a_x, a_y) & 0x7f;
            return tileNo;
        }
        protected void ShowMouseCursorAt(SpriteBatch a_spriteBatch, Vector2 a_pos)
        {
            a_spriteBatch.Draw(m_mousePointerTex, new Rectangle((int)a_pos.X, (int)a_pos.Y, m_mousePointerTex.Width, m_mousePointerTex.Height), null, Color.White, 0, new Vector2((float)(m_mousePointerTex.Width / 2), (float)(m_mousePointerTex.Height / 2)), SpriteEffects.None, 0f);
        }
        /// <summary>
        /// Returns the tile number only when the back end reports a floor tile, and 0 otherwise.
        /// </summary>
        protected byte GetAndSetTile(int a_tileX, int a_tileY)
        {
            byte tileNo = (byte)GetTile(a_tileX, a_tileY);
            if (ExposedFunctions.IsFloorTile(tileNo) == 1)
            {
                return tileNo;
            }
            else
            {
                return (byte)0;
            }
        }

        /// <summary>
        /// With an effect loaded, the colour and normal textures are set as effect parameters just
        /// before each draw. These per-sprite changes only apply because the caller's batch uses
        /// Immediate sort mode. SimpleShaders also passes the rectangle's size and position as
        /// fractions of the viewport.
        /// </summary>
        protected void DrawMulti(Texture2D colTexture, Texture2D normTexture, Rectangle outRect, Rectangle? sourceRect, Color color, float rotation, Vector2 origin, SpriteEffects effect, float layerDepth)
        {
            if (singleRoundEffect != null)
            {
                singleRoundEffect.Parameters["ScreenColTex"].SetValue(colTexture);
                singleRoundEffect.Parameters["ScreenNHTex"].SetValue(normTexture);

                if (m_usingShaders == GfxQuality.SimpleShaders)
                {
                    float screenWidth = graphics.GraphicsDevice.Viewport.Width;
                    // For example, a 96-wide rectangle at X = 480 on a 1920 screen gives
                    // WidthParam (0.05, 0.25).
                    float width = outRect.Width / screenWidth;
                    float x = outRect.X / screenWidth;
                    float screenHeight = graphics.GraphicsDevice.Viewport.Height;
                    float height = outRect.Height / screenHeight;
                    float y = outRect.Y / screenHeight;
                    singleRoundEffect.Parameters["WidthParam"].SetValue(new Vector2(width, x));
                    singleRoundEffect.Parameters["HeightParam"].SetValue(new Vector2(height, y));
                }
                spriteBatch.Draw(colTexture, outRect, sourceRect, color, rotation, origin, effect, layerDepth);
            }
            else
            {
                spriteBatch.Draw(colTexture, outRect, sourceRect, color, rotation, origin, effect, layerDepth);
            }
        }

        /// <summary>
        /// Always draws a ground tile chosen by map position modulo 8, which repeats every 8 tiles
        /// in each direction. On top of that it draws an obstacle overlay for non-floor tiles, or a
        /// push overlay for floor tiles 2..9. The flip from (index / m_tiles.Count) % 4 is only
        /// applied to the obstacle overlay.
        /// </summary>
        protected void DrawTileAtPos(int a_tileIndex, int a_tileX, int a_tileY, Rectangle a_outPos)
        {
            SpriteEffects renderEffect = SpriteEffects.None;
            int effectTypes = (a_tileIndex / m_tiles.Count) % 4;
            switch (effectTypes)
            {
                case 1:
                    renderEffect = SpriteEffects.FlipHorizontally;
                    break;
                case 2:
                    renderEffect = SpriteEffects.FlipVertically;
                    break;
                case 3:
                    renderEffect = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;
                    break;
                case 0:
                default:
                    renderEffect = SpriteEffects.None;
                    break;
            }

            // For example, tile (10, 3) gives id 2 + 3*8 = 26, so it uses ground texture 26.
            int id = (a_tileX % 8) + (a_tileY % 8) * 8 ;

            Texture2D textureToRender = m_tiles[id%64];
            
            DrawMulti(textureToRender, m_backNormal, a_outPos,  new Rectangle( 0, 0, textureToRender.Width, textureToRender.Height), m_ingameBaseColourWithoutShader,0f, new Vector2(0f, 0f),SpriteEffects.None, 0f);
            if (ExposedFunctions.IsFloorTile((byte)a_tileIndex) == 0)
            {
                // For example, with 72 entries in m_tiles, a non-floor tile 13 uses overlay 64 +
                // 13 % 8 = 69 and the normal map at the same index.
                Texture2D textureToRender2 = m_tiles[64 + a_tileIndex % (m_tiles.Count-64)];
                Texture2D normalTexture = m_tiles_BMP[64 + a_tileIndex % (m_tiles.Count - 64)];
                DrawMulti(textureToRender2, normalTexture, a_outPos, new Rectangle(0, 0, textureToRender2.Width, textureToRender2.Height), m_ingameBaseColourWithoutShader,0f, new Vector2(0f, 0f), renderEffect, 0f);
            }
            else if (a_tileIndex >= 2 && a_tileIndex < 2 + 8)
            {
                Texture2D textureToRender2 = m_pushTiles[(a_tileIndex - 2) % m_pushTiles.Count];
                Texture2D normalTexture = m_pushTiles_BMP[(a_tileIndex - 2) % m_pushTiles.Count];
                DrawMulti(textureToRender2, normalTexture, a_outPos, new Rectangle(0, 0, textureToRender2.Width, textureToRender2.Height), m_ingameBaseColourWithoutShader,0f, new Vector2(0f, 0f), SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Draws the world, and while the pre-level panel is still visible it draws that panel on
        /// top and slides it up by 50 each frame. It also brightens the base colour by 5 per frame:
        /// starting at 64, it passes 250 after 38 frames and is then set to 255.
        /// </summary>
        private void InGameDraw(GameTime gameTime)
        {
            InGameGfxDraw(gameTime);
            if (m_pregameviewOffsetY > (int)-(graphics.GraphicsDevice.Viewport.Height * 1.5))
            {
                PreLevelGfxDisplay( gameTime );
                m_pregameviewOffsetY -= 50;
            }
            if (m_ingameBaseColour.R < 250)
            {
                m_ingameBaseColour.R += 5;
                m_ingameBaseColour.G += 5;
                m_ingameBaseColour.B += 5;
            }
            else
            {
                m_ingameBaseColour.R = 255;
                m_ingameBaseColour.G = 255;
                m_ingameBaseColour.B = 255;
            }
            if (m_usingShaders == GfxQuality.NoShaders)
            {
                m_ingameBaseColourWithoutShader = m_ingameBaseColour;
            }
        }

        /// <summary>
        /// Draws an inventory picture for a back-end picture id. Ids 71 to 143 are split into
        /// blocks, each choosing a base picture and possibly an overlay: a number picture through
        /// toolLength + 16, the target picture for 96..119, or the homing picture for 120..143. For
        /// example, id 90 draws picture (90 - 88) % 9 = 2 with overlay 20.
        /// </summary>
        void DrawBoxItem( int id, int x2, int y2, Color color )
        {
            if(id < 0)
            {
                return;
            }
            if( id < 151)
            {
                int toolLength = -1;
                bool hasBullseye = id > 95 && id < 120;
                bool hasRadar = id > 119 && id < 144;
                if( id < 71 )
                {
                    id = 0;
                }
                else if( id > 70 && id < 80 )
                {
                    // id 71 gives (71 - 72) % 10 = -1, because C# % keeps the sign, and the check
                    // below then draws nothing.
                    id = (id - 72) % 10 + 0;
                }
                else if (id > 79 && id < 88)
                {
                    toolLength = 2;
                    id = (id - 80) % 9 + 0;
                }
                else if (id > 87 && id < 96)
                {
                    toolLength = 4;
                    id = (id - 88) % 9 + 0;
                }
                else if (id > 95 && id < 104)
                {
                    id = (id - 96) % 9 + 0;
                }
                else if (id > 103 && id < 112)
                {
                    toolLength = 2;
                    id = (id - 104) % 9 + 0;
                }
                else if (id > 111 && id < 120)
                {
                    toolLength = 4;
                    id = (id - 112) % 9 + 0;
                }
                else if (id > 119 && id < 128)
                {
                    id = (id - 120) % 9 + 0;
                }
                else if (id > 127 && id < 136)
                {
                    toolLength = 2;
                    id = (id - 128) % 9 + 0;
                }
                else if (id > 135 && id < 144)
                {
                    toolLength = 3;
                    id = (id - 136) % 9 + 0;
                }
                else if (id > 143 && id < 147)
                {
                    // Ids 144..146 map to the heart pictures 10..12, and 147..150 map to the speed
                    // pictures 13..16.
                    id = 10 + id - 144;
                }
                else if (id > 146 && id < 151)
                {
                    id = 13 + id - 147;
                }
                if (id < 0)
                {
                    return;
                }
                int smallBoxWidth = (m_invBoxWidth * 2 / 3);
                spriteBatch.Draw(m_inventoryPictures[id], new Rectangle(m_ingameScreenOffset + x2 + 4, y2 + 4, smallBoxWidth, smallBoxWidth), color);
                

                if (toolLength > 0)
                {
                    spriteBatch.Draw(m_inventoryPictures[toolLength + 16], new Rectangle(m_ingameScreenOffset + x2 + 4, y2 + 4, smallBoxWidth, smallBoxWidth), color);
                }
                if (hasBullseye)
                {
                    spriteBatch.Draw(m_inventoryPictures[21], new Rectangle(m_ingameScreenOffset + x2 + 4, y2 + 4, smallBoxWidth, smallBoxWidth), color);
                }
                if (hasRadar)
                {
                    spriteBatch.Draw(m_inventoryPictures[22], new Rectangle(m_ingameScreenOffset + x2 + 4, y2 + 4, smallBoxWidth, smallBoxWidth), color);
                }
            }
            else if(id == 171)
            {
                // The gem fills the whole box and ignores the slide offset. Ids 151..170 and those
                // above 171 draw nothing.
                spriteBatch.Draw(m_gem, new Rectangle(x2, y2, m_invBoxWidth, m_invBoxWidth), color);
            }
        }
        /// <summary>
        /// Each animation moves 4 pixels further left per frame, from X = 0 at count 50 to X = -200
        /// at count 0. It is removed on the frame its count drops below zero, and indices are
        /// removed highest first so earlier removals don't shift the later ones.
        /// </summary>
        void DrawInvAnimations()
        {
            int idx = 0;
            List<int> removeableElements = new List<int>();
            foreach( InvAnim animElem in m_animUsingInvObj )
            {
                animElem.m_countDown--;
                if( animElem.m_countDown < 0)
                {
                    removeableElements.Add(idx);
                }
                DrawBoxItem( animElem.m_defId, -(50-animElem.m_countDown) * 4, m_invBoxWidth * animElem.m_inventoryPos, Color.White );
                ++idx;
            }

            int cnt = removeableElements.Count;
            if( cnt > 0 )
            {
                for (int i = cnt - 1; i >= 0; --i)
                {
                    m_animUsingInvObj.RemoveAt(removeableElements[i]);
                }
            }
        }
        /// <summary>
        /// Draws dying objects shrinking around their back-end position. Bonuses (ids 11..70) and
        /// the exit are removed without animation. Others lose 3 percent of scale per frame and are
        /// removed once the value goes below zero, which is 34 frames from 100. Changes are
        /// collected in lists first because a dictionary can't be modified while it is being
        /// enumerated.
        /// </summary>
        void DrawDeadAnimations(List<DeferredDraw> a_drawList)
        {
            List<int> removedInstanceMap = new List<int>();
            List<int> elementsToBeRemoved = new List<int>();
            foreach (KeyValuePair<int, int> kvp in m_deadObjectAnimMap)
            {
                int defId = ExposedFunctions.GetObjectDefId(m_backEndStorage, kvp.Key);
                // If it is a bonus, skip animation
                if ((defId > 10 && defId < 71) || defId == 173)
                {
                    elementsToBeRemoved.Add(kvp.Key);
                    continue;
                }
                // How should object get added to draw list
                float xPos = (float)ExposedFunctions.GetObjectPosX(m_backEndStorage, kvp.Key) - m_heroPos.X + graphics.GraphicsDevice.Viewport.Width / 2;
                float yPos = (float)ExposedFunctions.GetObjectPosZ(m_backEndStorage, kvp.Key) - m_heroPos.Y + graphics.GraphicsDevice.Viewport.Height / 2;
                float scale = (float)kvp.Value / 100f;
                removedInstanceMap.Add(kvp.Key);
                Vector collBox = new Vector();
                ExposedFunctions.GetObjectCollissionBox(m_backEndStorage, kvp.Key, collBox);
                byte vulnBits = (defId > 150 && defId < 171)?ExposedFunctions.VulnerabilityBits(m_backEndStorage, kvp.Key):(byte)0;
                a_drawList.Add(new DeferredDraw(kvp.Key, (byte)defId, new Rectangle((int)xPos, (int)yPos, (int)((float)collBox.m_x * scale), (int)((float)collBox.m_z * scale)), 0f,vulnBits));
            }

            foreach (int key in removedInstanceMap)
            {
                int value = m_deadObjectAnimMap[key] - 3;
                if( value < 0 )
                {
                    value = 0;
                    elementsToBeRemoved.Add(key);
                }
                m_deadObjectAnimMap[key] = value;
            }
            foreach (int instId in elementsToBeRemoved)
            {
                m_deadObjectAnimMap.Remove(instId);
            }
        }
        /// <summary>
        /// Drawn only while the fade is above zero, so the panel fades out after it is closed. The
        /// fade scales all four colour channels together.
        /// </summary>
        private void ShowInstructionsPanel( )
        {
            if (m_instructionTick > 0)
            {
                float fade = m_instructionTick / 255f;
                MouseState mouseState = Mouse.GetState();
                spriteBatch.Begin( SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone );
                spriteBatch.Draw(m_mousePointerTex, new Rectangle(mouseState.X, mouseState.Y, m_mousePointerTex.Width, m_mousePointerTex.Height), Color.White);
                spriteBatch.Draw(m_instructionsTexture, 
                    new Rectangle(  graphics.GraphicsDevice.Viewport.Width / 2, 
                                    graphics.GraphicsDevice.Viewport.Height / 2, 
                                    m_instructionsTexture.Width,
                                    m_instructionsTexture.Height), 
                    new Rectangle(0, 0, m_instructionsTexture.Width, m_instructionsTexture.Height), 
                    new Color(fade,fade,fade,fade), 
                    0, 
                    new Vector2(m_instructionsTexture.Width / 2, m_instructionsTexture.Height / 2  ), 
                    SpriteEffects.None, 
                    0f);
                spriteBatch.End();
            }
        }
        private void ShowQuitQuestion()
        {
            if (m_quitTick > 0)
            {
                float fade = m_quitTick/255f;
                MouseState mouseState = Mouse.GetState();
                spriteBatch.Begin( SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
                spriteBatch.Draw(m_mousePointerTex, new Rectangle(mouseState.X, mouseState.Y, m_mousePointerTex.Width, m_mousePointerTex.Height), Color.White);
                spriteBatch.Draw(m_quitSign, new Rectangle(  graphics.GraphicsDevice.Viewport.Width / 2, 
                                                             graphics.GraphicsDevice.Viewport.Height / 2, 
                                                             m_quitSign.Width,
                                                             m_quitSign.Height), 
                                new Rectangle(0, 0, m_quitSign.Width, m_quitSign.Height), 
                                new Color(fade, fade, fade, fade), 
                                0, 
                                new Vector2(m_quitSign.Width / 2, m_quitSign.Height / 2), 
                                SpriteEffects.None, 
                                0f);
                spriteBatch.End();
            }
        }
        /// <summary>
        /// Moves the picture 20 pixels to the right per frame until its centre reaches mid-screen,
        /// the same threshold GraphicsSelect waits for. The origin is the picture's horizontal
        /// centre, so the X position is its centre.
        /// </summary>
        private void DrawGraphicsSelect()
        {
            base.GraphicsDevice.Clear(Color.Black);
            if (m_tickPictureIntoScreen < graphics.GraphicsDevice.Viewport.Width/2 )
            {
                m_tickPictureIntoScreen += 20;
            }
            int width = m_graphicsSelectTexture.Width;
            int height = m_graphicsSelectTexture.Height;
            if( IsHiDefAvailable() == false )
            {
                // Without HiDef only the top 290 pixels of the picture are shown, matching the
                // selection code, which ignores the lower bands in that case.
                height = 290;
            }
            MouseState mouseState = Mouse.GetState();
            spriteBatch.Begin( SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);
            spriteBatch.Draw(m_mousePointerTex, new Rectangle(mouseState.X, mouseState.Y, m_mousePointerTex.Width, m_mousePointerTex.Height), Color.White);
            spriteBatch.Draw(m_graphicsSelectTexture, new Rectangle(m_tickPictureIntoScreen, 0, width, height), new Rectangle(0, 0, width, height), Color.White, 0, new Vector2(m_graphicsSelectTexture.Width / 2, 0), SpriteEffects.None, 0f);
            spriteBatch.End();
        }
        /// <summary>
        /// Draws the visible tile window around the hero in one Immediate batch with the per-sprite
        /// effect: tiles first, then the queued objects, dying objects and the hero on top. Map
        /// coordinates wrap, so the map repeats in both directions.
        /// </summary>
        private void InGameGfxDrawActualDrawing(GameTime gameTime, BlendState blendState)
        {
            base.GraphicsDevice.Clear(Color.Black);
            int bgTileWidth = TileStats.Tile_Width;
            int bgTileHeight = TileStats.Tile_Height;
            int mapTileWidth = TileStats.Tile_Width;
            int mapTileHeight = TileStats.Tile_Height;
            
            int orgWindowHeight = (int)Math.Round((double)(base.GraphicsDevice.Viewport.Height) / (double)bgTileHeight);
            int orgWindowWidth = (int)Math.Round((double)(base.GraphicsDevice.Viewport.Width) / (double)bgTileWidth);
            int heroXPos = (int)m_heroPos.X;
            int heroYPos = (int)m_heroPos.Y;
            // Pixel scroll within the current tile. For example, with 64-pixel tiles and the hero
            // at X = 1000, tile 15 is the start and the scroll is -40.
            int bgTileMoveX = -(heroXPos % bgTileWidth);
            int bgTileMoveY = -(heroYPos % bgTileHeight);
            int bgTileStartX = heroXPos / bgTileWidth;
            int bgTileStartY = heroYPos / bgTileHeight;

            double xPos = (double)base.GraphicsDevice.Viewport.Width;
            double yPos = (double)base.GraphicsDevice.Viewport.Height;
            // Moves the start back by half a screen of tiles. A fractional remainder adds to the
            // scroll: on a 1366-wide screen 1366 / 128 is about 10.67, so the start is tile 4, and
            // 0.328 * 64 = 21 more pixels, giving -61.
            double floatXPos = (double)bgTileStartX - xPos / (2.0 * (double)bgTileWidth);
            int intXpos = (int)floatXPos;
            bgTileMoveX -= (int)((floatXPos - (double)intXpos) * (double)bgTileWidth);
            double floatYPos = (double)bgTileStartY - yPos / (2.0 * (double)bgTileHeight);
            int intYpos = (int)floatYPos;
            bgTileMoveY -= (int)((floatYPos - (double)intYpos) * (double)bgTileHeight);

            List<DeferredDraw> m_drawOnTopList = new List<DeferredDraw>();
            spriteBatch.Begin( SpriteSortMode.Immediate, blendState, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone, singleRoundEffect);
            // One extra tile is drawn on each side, covering partly visible tiles at the edges
            // when scrolling.
            for (int y = -1; y != orgWindowHeight + 2; ++y)
            {
                int fixedYpos = y + intYpos;
                // The while loops wrap coordinates into 0..Tile_Height-1 and 0..Tile_Width-1, the
                // values used as the map size here.
                while (fixedYpos < 0)
                {
                    fixedYpos += mapTileHeight;
                }
                while (fixedYpos >= mapTileHeight)
                {
                    fixedYpos -= mapTileHeight;
                }
                for (int x = -1; x != orgWindowWidth + 2; ++x)
                {
                    int fixedXpos = x + intXpos;
                    while (fixedXpos < 0)
                    {
                        fixedXpos += mapTileWidth;
                    }
                    while (fixedXpos >= mapTileWidth)
                    {
                        fixedXpos -= mapTileWidth;
                    }
                    int tileId = GetTile(fixedXpos, fixedYpos);
                    DrawTileAtPos(tileId, fixedXpos, fixedYpos, new Rectangle(m_ingameScreenOffset + bgTileMoveX + x * bgTileWidth, bgTileMoveY + y * bgTileHeight, bgTileWidth, bgTileHeight));
                    // Objects are only queued while their tile is visited, so they are drawn after
                    // every tile and appear on top of the ground.
                    DrawObjectListForTile(fixedXpos, fixedYpos, m_drawOnTopList);
                }
            }
            DrawDeadAnimations(m_drawOnTopList);
            DrawAllDeferred(m_drawOnTopList);
            DrawHero();
            spriteBatch.End();

        }

        /// <summary>
        /// Draws the HUD: 16 inventory slots with quick-key labels, the slide-out animations, the
        /// compass with gem and exit markers, the life bar and the cursor. The slot size is the
        /// height divided by 16, capped at half the box texture width, and it is stored for the
        /// click test in InGameLoop.
        /// </summary>
        void InGameMenusDraw(GameTime gameTime)
        {
            //DRAW MENU STUFFS
            int invBoxWidth = graphics.GraphicsDevice.Viewport.Height/16; 
            if (invBoxWidth > m_inventoryBox.Width/2)
            {
                invBoxWidth = m_inventoryBox.Width/2;
            }
            m_invBoxWidth = invBoxWidth;
            int bgItemCount = 0;
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);
            spriteBatch.DrawString(spritefont1, "TRIAL VERSION", new Vector2(64.0f, 0.0f), Color.White);
            int yPos = graphics.GraphicsDevice.Viewport.Height;
            int xPos = graphics.GraphicsDevice.Viewport.Width;
            int boxOffset = (m_invBoxWidth * 2 / 3);
            for (int i = 0; i != 16; ++i)
            {
                spriteBatch.Draw(m_inventoryBox, new Rectangle(0, bgItemCount, invBoxWidth, invBoxWidth), Color.White);
                // Quick-key labels come from 8-pixel cells of a strip, and cell i belongs to slot
                // i.
                spriteBatch.Draw(m_quickKeys, new Rectangle(boxOffset + 2, bgItemCount + 4, 8, 8), new Rectangle(i * 8, 0, 8, 8), Color.White);
                int id = ExposedFunctions.GetInventoryItemId(m_backEndStorage, 1, i);
                if (id != 0)
                {
                    int dispId = ExposedFunctions.GetInventoryPictureIdFromInstance(m_backEndStorage, id);
                    if (m_inventoryTickMemory[i] < 500.0)// Fading in picture when adding it to inventory
                    {
                        double aHalfHeight = graphics.GraphicsDevice.Viewport.Height/2;
                        double aHalfWidth = graphics.GraphicsDevice.Viewport.Width/2;
                        double tick = m_inventoryTickMemory[i];
                        // New items fly in a straight line from the screen centre to their slot
                        // over 50 frames (tick 0 to 500 in steps of 10), fading in fully by tick
                        // 100. At tick 250 the picture is halfway between the two.
                        int textXPos = (int)(((aHalfWidth * (500.0 - tick)) + (boxOffset * tick))/ 500.0)- boxOffset;
                        int textYPos = (int)(((aHalfHeight * (500.0 - tick)) + ((bgItemCount + boxOffset) * tick)) / 500.0)- boxOffset;
                        float fade = (float)(tick / 100.0);
                        DrawBoxItem(dispId, textXPos, textYPos, new Color(fade, fade, fade, fade));
                        m_inventoryTickMemory[i] += 10;
                    }
                    else
                    {
                        DrawBoxItem(dispId, 0, bgItemCount, Color.White);
                    }
                }
                else
                {
                    // Resetting an empty slot makes the next item placed there fly in again.
                    m_inventoryTickMemory[i] = 0;
                }
                bgItemCount += invBoxWidth;
            }
            DrawInvAnimations();
            // The compass sits at the bottom centre at half size. The gem marker is placed a
            // quarter of the texture width along the key direction, and the exit marker a seventh
            // of it along the door direction.
            int compassX = m_ingameScreenOffset + xPos / 2 - m_compass.Width / 4, compassY = yPos - m_compass.Height / 2;
            spriteBatch.Draw(m_compass, new Rectangle(compassX, compassY, m_compass.Width / 2, m_compass.Height / 2), Color.White);
            compassX -= 10;
            compassY -= 10;
            compassX += m_compass.Width / 4;
            compassY += m_compass.Height / 4;
            float doorLengthGem = m_compass.Width / 4;
            spriteBatch.Draw(m_gem, new Rectangle(compassX + (int)(m_keyDirection.X*doorLengthGem), compassY + (int)(m_keyDirection.Z*doorLengthGem), 16, 16), Color.White);
            float doorLength = m_compass.Width / 7;
            spriteBatch.Draw(m_exit, new Rectangle(compassX + (int)(m_doorDirection.X*doorLength), compassY + (int)(m_doorDirection.Z*doorLength), 16, 16), Color.White);
            double lifePercentage = ExposedFunctions.GetPlayerLifePercentage(m_backEndStorage, 1);
            if (lifePercentage > 1.0)
            {
                lifePercentage = 1.0;
            }
            int lifeCounterWidth = m_lifeCounterBorder.Width / 2;
            int lifeRight = xPos - lifeCounterWidth;
            spriteBatch.Draw(m_lifeCounterBorder, new Rectangle(lifeRight, 0, lifeCounterWidth, yPos), Color.White);
            // The bar fills upward from the bottom: at 1080 pixels and 25% life the top is at 1080
            // - 270 = 810. Values above 1 are clamped first.
            int lifeTopOffset = (int)(yPos - (lifePercentage * yPos));
            spriteBatch.Draw(m_lifeCounter, new Rectangle(lifeRight, lifeTopOffset, lifeCounterWidth, yPos), Color.White);
            ShowMouseCursorAt(spriteBatch, m_mousePos);
            spriteBatch.End();
        }
        /// <summary>
        /// Incremented by AddLight and reset to zero only after the lit composite in InGameGfxDraw.
        /// </summary>
        int m_normalLightCount = 0;
        /// <summary>
        /// Stores a light whose X and Z are converted from screen pixels to fractions of the
        /// viewport, with Y kept as given.
        /// </summary>
        void AddLight(Vector3 lightPos, Color lightCol)
        {
            if (m_normalLightCount < MaxNormalLightCount)
            {
                lightPos.X = lightPos.X / graphics.GraphicsDevice.Viewport.Width;
                lightPos.Z = lightPos.Z / graphics.GraphicsDevice.Viewport.Height;
                m_normalLightPositions[m_normalLightCount] = lightPos;
                m_normalLightColours[m_normalLightCount] = lightCol.ToVector4();
                ++m_normalLightCount;
            }
        }
        /// <summary>
        /// Draws the world with the selected quality and then the HUD. Medium and higher draw the
        /// world into two render targets, colour and normals/height, then cover the screen with
        /// them through the lighting effect, passing the lights collected during that world pass.
        /// </summary>
        private void InGameGfxDraw(GameTime gameTime)
        {
            if (m_usingShaders == GfxQuality.NoShaders)
            {
                m_ingameBaseColourWithoutShader = m_ingameBaseColour;
            }
            m_lightPositions[0] = new Vector3(0.5f, -0.9f, 0.5f);
            if (m_usingShaders == GfxQuality.SimpleShaders)
            {
                singleRoundEffect.Parameters["LightPosition"].SetValue(m_lightPositions[0]);
                singleRoundEffect.Parameters["FadeColor"].SetValue(m_ingameBaseColour.ToVector3());
            }
            if (m_usingShaders >= GfxQuality.MediumShaders)
            {
                // Saves the currently bound target, or null for the back buffer, so it can be
                // restored after the off-screen pass.
                RenderTarget2D originalTarget = base.GraphicsDevice.GetRenderTargets().Count() > 0 ? (RenderTarget2D)(base.GraphicsDevice.GetRenderTargets()[0].RenderTarget) : null;
                m_shaderDataDisplay = false;
                base.GraphicsDevice.SetRenderTargets(
                    ShaderRenderTarget,
                    ShaderRenderTarget2
                    );
                // Colour blends like AlphaBlend, but AlphaDestinationBlend is Zero. The alpha
                // written to the targets is therefore the incoming sprite's alpha, not an
                // accumulation of everything drawn there.
                BlendState testBlendState = new BlendState();
                testBlendState.AlphaDestinationBlend = Blend.Zero;
                testBlendState.BlendFactor = BlendState.AlphaBlend.BlendFactor;
                testBlendState.ColorBlendFunction = BlendState.AlphaBlend.ColorBlendFunction;
                testBlendState.ColorDestinationBlend = BlendState.AlphaBlend.ColorDestinationBlend;
                testBlendState.ColorSourceBlend = BlendState.AlphaBlend.ColorSourceBlend;
                InGameGfxDrawActualDrawing(gameTime, testBlendState );
                // A RenderTarget2D is itself a Texture2D, so these assignments replace the
                // textures created in GraphicsSelect, released here, with the targets themselves.
                if (ShaderTexture != ShaderRenderTarget)
                {
                    ShaderTexture.Dispose();
                    ScreenNormalsAndHeight.Dispose();
                }
                ShaderTexture = ShaderRenderTarget;
                ScreenNormalsAndHeight = ShaderRenderTarget2;
                base.GraphicsDevice.SetRenderTarget(originalTarget);
                
                simpleShadeEffect.Parameters["ScreenColTex"].SetValue(ShaderTexture);
                simpleShadeEffect.Parameters["ScreenNHTex"].SetValue(ScreenNormalsAndHeight);
                switch (m_usingShaders)
                {
                    case GfxQuality.MediumShaders:
                    case GfxQuality.HighEndShaders:
                    case GfxQuality.SuperHighEndShaders:
                        {
                            simpleShadeEffect.Parameters["LightCount"].SetValue(MaxLightCount-1);
                            simpleShadeEffect.Parameters["nhLightCount"].SetValue(m_normalLightCount);
                            simpleShadeEffect.Parameters["nhLightPositions"].SetValue(m_normalLightPositions);
                            simpleShadeEffect.Parameters["nhLightColours"].SetValue(m_normalLightColours);
                            simpleShadeEffect.Parameters["LightPositions"].SetValue(m_lightPositions);
                            simpleShadeEffect.Parameters["FadeColor"].SetValue(m_ingameBaseColour.ToVector3());
                            break;
                        }
                    default:
                        break;
                }
                spriteBatch.Begin( SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone, simpleShadeEffect);
                spriteBatch.Draw(ShaderTexture, new Rectangle( 0,0,graphics.GraphicsDevice.Viewport.Width,graphics.GraphicsDevice.Viewport.Height), Color.White);
                spriteBatch.End();
                // The lights were gathered during the off-screen pass above and already uploaded,
                // so resetting here starts the next frame with an empty list.
                m_normalLightCount = 0;
            }
            else
            {
                m_shaderDataDisplay = false;
                InGameGfxDrawActualDrawing(gameTime, BlendState.AlphaBlend);
            }
            InGameMenusDraw(gameTime);
        }

        // This is called when the game should draw itself.
        protected override void Draw(GameTime gameTime)
        {
            // GameOn and InGameQuit force the slide offset to zero before drawing, so play is
            // always drawn in place. TitleScreen reuses the graphics-selection picture for the
            // single frame it lasts.
            switch (m_gameState)
            {
                case GameState.GraphicsSelect:
                case GameState.TitleScreen:
                    DrawGraphicsSelect();
                    break;
                case GameState.Instructions:
                    PreLevelGraphicsDisplay(gameTime);
                    ShowInstructionsPanel();
                    break;
                case GameState.GameOn:
                    m_ingameScreenOffset = 0;
                    InGameDraw( gameTime );
                    ShowQuitQuestion();
                    break;
                case GameState.PreGameStart:
                    PreLevelGraphicsDisplay(gameTime);
                    ShowInstructionsPanel();
                    ShowQuitQuestion();
                    break;
                case GameState.GameOverScreen:
                    GameOverDisplay(gameTime);
                    ShowQuitQuestion();
                    break;
                case GameState.GameCompleteScreen:
                    GameCompleteScreen(gameTime);
                    break;
                case GameState.InGameQuit:
                    m_ingameScreenOffset = 0;
                    InGameDraw(gameTime);
                    ShowQuitQuestion();
                    break;
                case GameState.SaveAndExit:
                    PreLevelGraphicsDisplay( gameTime );
                    ShowQuitQuestion();
                    break;
                default:
                    break;
            }
            
            
            base.Draw(gameTime);
            
        }
        #endregion
    }
}
