#region Using Statements
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using iniFile;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = System.Drawing.Rectangle;
using Point = System.Drawing.Point;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using ButtonState = Microsoft.Xna.Framework.Input.ButtonState;
#endregion

namespace Model3D
{
    /// <summary>
    /// This is the main type for your game.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        private GraphicsDeviceManager graphics;

        private SpriteBatch spriteBatch;

        private Model myModel;

        private float aspectRatio;

        private float modelRotation;

        private Vector3 modelPosition = Vector3.Zero;

        private Vector3 cameraPosition = new Vector3(0, 0, 300);

        private Vector3 modelVelocity = Vector3.Zero;

        private KeyboardState currentKeyState = Keyboard.GetState();

        bool Light = false;

        string ModelChoose = null;

        string GameChoose = null;

        string TypeChoose = null;

        bool ScreenShootBool;

        Color ColorEkran = Color.White;

        INIFiles IniFile = new INIFiles();

        string path = Path.GetDirectoryName(Assembly.GetAssembly(typeof(Game1)).Location);

        /// <summary>
        /// Arguments take the form -model/name, -game/name, -type/name and -ss; any other argument,
        /// or none at all, requests exit.
        /// </summary>
        public Game1(string[] args)
        {
            graphics = new GraphicsDeviceManager(this);

            if (args.Length >= 1)
            {
                foreach (string arg in args)
                {
                    // IndexOf matches the prefix anywhere in the argument and Replace removes
                    // every occurrence, so "-model/a-model/b" becomes "ab".
                    if(arg.IndexOf("-model/") != -1) // Pobieranie ścieżki modelu
                    {
                        ModelChoose = arg.Replace("-model/", "");
                    }
                    else if (arg.IndexOf("-game/") != -1) // Pobieranie gry
                    {
                        GameChoose = arg.Replace("-game/", "");
                    }
                    else if (arg.IndexOf("-type/") != -1) // Pobieranie rodzaju modelu
                    {
                        TypeChoose = arg.Replace("-type/", "");
                    }
                    else if (arg.IndexOf("-ss") != -1) // Włączenie zrzutów ekranu
                    {
                        ScreenShootBool = true;
                    }
                    else
                    {
                        // Exit only queues the request; the rest of the constructor still runs
                        // with whatever was parsed so far.
                        Exit();
                    }
                }
            }
            else
            {
                Exit();
            }

            // options.ini is read from the folder that holds the program's assembly.
            IniFile.iniFile(Path.Combine(path, "options.ini"));

            // Convert.ToInt32 throws on a non-numeric value in the settings file; there is no
            // fallback beyond the defaults of 600 and 800.
            graphics.PreferredBackBufferHeight = Convert.ToInt32(IniFile.GetString("MODEL3D", "windowHeight", "600")); // Wysokość
            graphics.PreferredBackBufferWidth = Convert.ToInt32(IniFile.GetString("MODEL3D", "windowWidth", "800")); // Szerokość
            // Only "white" and "black" are recognised; any other value, including the default
            // "blue", gives CornflowerBlue.
            switch (IniFile.GetString("MODEL3D", "color", "blue")) // Tło
            {
                case "white":
                    ColorEkran = Color.White;
                    break;
                case "black":
                    ColorEkran = Color.Black;
                    break;
                default:
                    ColorEkran = Color.CornflowerBlue;
                    break;
            }
            graphics.IsFullScreen = IniFile.GetBoolean("MODEL3D", "fullscreen", false); // Pełny ekran

            Content.RootDirectory = "Model"; // Ścieżka modeli

            // The window title uses the same game\type\model order as the content path and
            // screenshot file name.
            Window.Title = "Model3D - " + GameChoose + "\\" + TypeChoose + "\\" + ModelChoose; // Tytuł okna
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Załadowanie modeli
            // Without a model the exit queued in the constructor ends the viewer before anything
            // is drawn, so nothing is loaded.
            if (ModelChoose != null)
                myModel = Content.Load<Model>(GameChoose + "\\" + TypeChoose + "\\" + ModelChoose);

            // Read once after the device exists; a later window resize is not reflected in the
            // projection.
            aspectRatio = graphics.GraphicsDevice.Viewport.AspectRatio;
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed || Keyboard.GetState().IsKeyDown(Keys.Escape))
                this.Exit();

            // Keyboard state is read once per frame so every key check in UpdateInput sees the
            // same snapshot.
            currentKeyState = Keyboard.GetState();
            
            UpdateInput();

            // Velocity decays by 5% per frame, so a speed of 1 falls to about 0.36 after 20
            // frames.
            modelPosition += modelVelocity;
            modelVelocity *= .95f;

            base.Update(gameTime);
        }

        /// <summary>
        /// In each pair the first key wins when both are held, and every step is per frame, so
        /// speed depends on frame rate.
        /// </summary>
        protected void UpdateInput()
        {
            if (currentKeyState.IsKeyDown(Keys.A))
            {
                modelRotation += 0.01f; // Obrót
            }
            else if (currentKeyState.IsKeyDown(Keys.D))
            {
                modelRotation -= 0.01f; // Obrót
            }

            if (currentKeyState.IsKeyDown(Keys.F))
            {
                // Zooming out moves 3 units per frame but zooming in only 2, so the two do not
                // cancel.
                cameraPosition.Z += 3; // Oddalenie obrazu
            }
            else if (currentKeyState.IsKeyDown(Keys.R))
            {
                cameraPosition.Z -= 2; // Przybliżenie obrazu
            }

            if (currentKeyState.IsKeyDown(Keys.W))
            {
                cameraPosition.Y += 2; // W góre ekranu
            }
            else if (currentKeyState.IsKeyDown(Keys.S))
            {
                cameraPosition.Y -= 2; // W dół ekranu
            }

            if (currentKeyState.IsKeyDown(Keys.Left))
            {
                modelPosition.X -= 2; // Przesunięcie w lewo
            }
            else if (currentKeyState.IsKeyDown(Keys.Right))
            {
                modelPosition.X += 2; // Przesunięcie w prawo
            }

            if (currentKeyState.IsKeyDown(Keys.Up))
            {
                modelPosition.Y += 2; // Przesunięcie w górę
            }
            else if (currentKeyState.IsKeyDown(Keys.Down))
            {
                modelPosition.Y -= 2; // Przesunięcie w dół
            }

            if (currentKeyState.IsKeyDown(Keys.PageUp))
            {
                // Moving the model along Z toward the camera at Z 300 makes it look larger; it is
                // not a scale change.
                modelPosition.Z += 1; // Powiększenie modelu
            }
            else if (currentKeyState.IsKeyDown(Keys.PageDown))
            {
                modelPosition.Z -= 1; // Pomniejszenie modelu
            }

            // Światło
            if (currentKeyState.IsKeyDown(Keys.N))
            {
                Light = true; // Włączenie światła
            }
            else if (currentKeyState.IsKeyDown(Keys.M))
            {
                Light = false; // Wyłączenie światła
            }

            // This fires on every frame P is held, writing the same file again each time.
            if (currentKeyState.IsKeyDown(Keys.P))
            {
                if(ScreenShootBool == true)
                {
                    ScreenShot(); // Zrobienie screenshota
                }
            }
        }

        private void ScreenShot()
        {
            // The capture size is the preferred back buffer size, not the measured client area.
            Rectangle rect = new Rectangle(0, 0, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);

            using (Bitmap bitmap = new Bitmap(rect.Width, rect.Height))
            {
                using (System.Drawing.Graphics gfxScreenshot = System.Drawing.Graphics.FromImage(bitmap))
                {
                    // ClientBounds starts at the drawn area's top left on the screen, so only the
                    // rendered area is copied.
                    gfxScreenshot.CopyFromScreen(new Point(Window.ClientBounds.X, Window.ClientBounds.Y), Point.Empty, rect.Size);
                }

                // The file overwrites any earlier shot of the same model; the Images\game\type
                // folders must already exist or Save throws.
                bitmap.Save(Path.Combine(path, "Images", GameChoose, TypeChoose, ModelChoose + ".png"), System.Drawing.Imaging.ImageFormat.Png);
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(ColorEkran);

            // Bone transforms are absolute so each mesh is placed by its parent bone before
            // rotation and translation.
            Matrix[] transforms = new Matrix[myModel.Bones.Count];

            myModel.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in myModel.Meshes)
            {
                // The cast assumes every mesh effect is a BasicEffect; any other effect type
                // throws here.
                foreach (BasicEffect effect in mesh.Effects)
                {
                    if (Light == true)
                    {
                        effect.EnableDefaultLighting();
                        // LightingEnabled is set again after EnableDefaultLighting to keep the on
                        // state explicit alongside the off branch.
                        effect.LightingEnabled = true;
                    }
                    else
                    {
                        effect.LightingEnabled = false; // Wyłączenie światła
                    }

                    // Order matters: bone transform, then rotation about Y at the model origin,
                    // then translation, so the model spins in place.
                    effect.World = transforms[mesh.ParentBone.Index] * Matrix.CreateRotationY(modelRotation) * Matrix.CreateTranslation(modelPosition); // Ustawienie modelu
                    // The camera always looks at the world origin, so moving the camera up tilts
                    // the view rather than panning.
                    effect.View = Matrix.CreateLookAt(cameraPosition, Vector3.Zero, Vector3.Up); // Ustawienie kamery
                    // Near plane 1 and far plane 10000 bound what is drawn; zooming the camera
                    // past Z 1 clips the model.
                    effect.Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45), aspectRatio, 1, 10000); // Ustawienie pola widoku
                }

                mesh.Draw();
            }

            base.Draw(gameTime);
        }
    }
}
