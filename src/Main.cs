/*
 * Runs an XNA game in which the keyboard moves a skinned, animated character over a height-mapped
 * field, with a chase camera behind it and a WinForms chat form drawn on top. The constructor
 * creates the field and the form manager, and LoadContent later gives them graphics content. Each
 * Update first runs HandleInput, which sets Position, Direction, Rotation and the walk flag.
 * UpdateCamera then rebuilds the view from that state, and the animation advances only while a key
 * moved the character. Draw consumes the view and projection built earlier.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using ContentLibrary;
using ContentLibrary.Model;
using AnimationModel.UI;
using AnimationModel.Map;
using AnimationModel.UI.Forms;
using System.Windows.Forms;

namespace AnimationModel
{
    static class Program
    {
        /// <summary>
        /// アプリケーション起動
        /// </summary>
        static void Main(string[] args)
        {
            // The using block disposes the game once Run returns, which happens when the game
            // exits.
            using (Main game = new Main())
            {
                game.Run();
            }
        }
    }

    /// <summary>
    /// Implements IWin32Window so the game can own WinForms forms; FormMgr.Show casts its Game to
    /// Main for this.
    /// </summary>
    public class Main : Microsoft.Xna.Framework.Game, IWin32Window
    {
        #region 変数群
        /// <summary>
        /// Camera offset in the character's local frame: above and behind, on -Z. UpdateCamera
        /// rotates it by Direction.
        /// </summary>
        private readonly Vector3 CameraPosition = new Vector3(0, 4f, -15f);
        private readonly Vector3 CameraTarget = new Vector3(0, 3f, 0f);
        /// <summary>
        /// Distance per Update call, not scaled by elapsed time, so speed follows the update rate.
        /// </summary>
        private const float moveSpeed = 0.1f;// 速度
        /// <summary>
        /// Radians turned per Update call while Left or Right is held.
        /// </summary>
        private const float turnSpeed = 0.02f;// 向き

        GraphicsDeviceManager graphics;
        AnimationPlayer animationPlayer;

        Vector3 Position;// モデル座標
        float Direction;// モデルの向く向き
        /// <summary>
        /// Rebuilt from Direction on every HandleInput and used as the world rotation in Draw.
        /// </summary>
        Matrix Rotation;// モデルの回転
        /// <summary>
        /// 1 when any arrow key was held this frame. Update advances the clip only on 1, so
        /// releasing the keys freezes the current pose.
        /// </summary>
        int animationStateIndex = 0;// アニメーションがWALKかIDOL化の判定
        Model Player;

        // カメラ
        Matrix projection, view;

        public IntPtr Handle
        {
            get { return this.Window.Handle; }
        }

        // 独自クラス
        private Util util;
        private AnimationModel.Map.Field map;
        private AnimationModel.UI.FormMgr fm;

        #endregion

        #region コンストラクタ
        /// <summary>
        /// Field and FormMgr are only constructed here; they get their graphics content in
        /// LoadContent.
        /// </summary>
        public Main() : base() {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            
            graphics.PreferredBackBufferWidth = 800;
            graphics.PreferredBackBufferHeight = 600;
            graphics.MinimumVertexShaderProfile = ShaderProfile.VS_2_0;
            graphics.MinimumPixelShaderProfile = ShaderProfile.PS_2_0;

            this.IsMouseVisible = true;

            this.util = new Util();
            this.map = new AnimationModel.Map.Field(graphics, Content, "map001");

            this.fm = new AnimationModel.UI.FormMgr(graphics, this);

            this.graphics.IsFullScreen = true;
        }
        #endregion

        #region 基本メソッド
        protected override void Initialize()
        {
            // 射影マトリクス作成
            Viewport viewport = graphics.GraphicsDevice.Viewport;
            // The float cast avoids integer division: 800/600 gives 1.333 instead of 1.
            float aspectRatio = (float)viewport.Width / viewport.Height;
            projection = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45), aspectRatio, 1, 10000);

            map.Initialize();

            base.Initialize();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        protected override void LoadContent()
        {
            // モデルロード
            Player = Content.Load<Model>("char");

            // モデルからアニメーション設定を取得
            AnimationData data = Player.Tag as AnimationData;
            if (data == null)
            {
                // The model has to come through a processor that stores AnimationData in its Tag;
                // without it nothing can be animated.
                throw new InvalidOperationException("SkinningDataタグがありません");
            }

            // アニゴー
            animationPlayer = new AnimationPlayer(data);

            // アニメーション取り出して再生を指定
            AnimationClip clip = data.AnimationClips["WALK"];
            animationPlayer.StartClip(clip);
            // A zero-time update computes a pose, so GetSkinTransforms has valid bones in the
            // first Draw even if the character never moves.
            animationPlayer.Update(new TimeSpan(), true, Matrix.Identity);

            // ステージ
            map.LoadGraphicsContent();

            fm.LoadContent();
            // false keeps the form's own size instead of stretching it to the window.
            fm.Add("CHAT", new ChatForm(), false);
            fm.Show("CHAT");
            
        }
        #endregion

        protected override void Update(GameTime gameTime)
        {
            HandleInput();
            UpdateCamera(gameTime);

            if (animationStateIndex == 1) // WALKのとき
                animationPlayer.Update(gameTime.ElapsedGameTime, true, Matrix.Identity);

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // 画面を青で初期化
            GraphicsDevice device = graphics.GraphicsDevice;
            device.Clear(Color.CornflowerBlue);
            Matrix[] bones = animationPlayer.GetSkinTransforms();

            bones[0].Translation = Position;

            // Render the skinned mesh.
            Matrix World = Rotation * Matrix.CreateTranslation(Position);

            foreach (ModelMesh mesh in Player.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    effect.Parameters["Bones"].SetValue(bones);
                    effect.Parameters["World"].SetValue(World);
                    effect.Parameters["View"].SetValue(view);
                    effect.Parameters["Projection"].SetValue(projection);
                }
                mesh.Draw();
            }

            map.Draw(view, projection);
            // fm is null after Escape, so frames that run before the game closes skip the overlay.
            if(fm != null)
            {
                fm.SetFormPropaty("CHAT", "txtFPS", "FPS : " + util.GetFPS(gameTime));
                fm.Draw();
            }

            base.Draw(gameTime);
        }

        #region モデル描画
        /// <summary>
        /// Draws a static model with BasicEffect, composing each mesh's absolute bone transform
        /// with world. The typed foreach casts each effect, so a mesh with any other effect type
        /// throws.
        /// </summary>
        private void DrawModel(Model model, Matrix world)
        {
            Matrix[] bones = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(bones);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect effect in mesh.Effects)
                {
                    effect.EnableDefaultLighting();
                    effect.PreferPerPixelLighting = true;
                    effect.World = bones[mesh.ParentBone.Index] * world;
                    effect.View = view;
                    effect.Projection = projection;
                }
                mesh.Draw();
            }
        }
        #endregion
        #region 自キャラ操作
        private void HandleInput()
        {
            bool moved = false;

            // ESC で終了
            Microsoft.Xna.Framework.Input.KeyboardState kState = Keyboard.GetState();
            if (kState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Escape))
            {
                // Esc may still be held in a frame that runs before the game has closed.
                if (fm != null)
                    fm.Dispose();
                fm = null;
                this.Exit();
            }

            // Enterで文字入力にする
            if (fm != null && kState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Enter))
            {
                // Enter only moves focus to the chat input; Focus does nothing if it already has
                // it.
                fm.Focus("CHAT", "txtMessage");// 一回目は入力にフォーカスするだけ
            }

            // 左右キー
            float turn = 0;
            if (kState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Left))
            {
                turn++;
                moved = true;
            }
            if (kState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Right))
            {
                turn--;
                moved = true;
            }
            // Holding Left and Right together cancels the turn, but still counts as moving.
            Direction += turn * turnSpeed;

            // 上下キー
            Vector3 move = Vector3.Zero;
            if (kState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Up))
            {
                move.Z = 1;
                moved = true;
            }
            if (kState.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Down))
            {
                // Down is checked after Up, so holding both moves backward.
                move.Z = -1;
                moved = true;
            }

            // キャラの移動
            Rotation = Matrix.CreateRotationY(Direction);
            // Rotates the local forward step by Direction. For Direction = π/2, (0,0,1) becomes
            // (1,0,0), and after scaling the step is 0.1 along +X.
            Vector3 transformedMove = Vector3.Transform(move, Rotation);
            transformedMove *= moveSpeed;

            Vector3 newPosition = Position + transformedMove;

            // マップチェック
            if ( map.IsOnMap(newPosition) )
            {
                Position = newPosition;

                // Snaps the character to the terrain height at its new X/Z.
                Position.Y = map.GetHeight(Position);

            }

            animationStateIndex = moved ? 1 : 0;
        }
        #endregion 
        #region カメラ制御
        private void UpdateCamera(GameTime gameTime)
        {
            Matrix facingMatrix = Matrix.CreateRotationY(Direction);
            // With Direction 0 and Position at the origin, the camera sits at (0,4,-15) and looks
            // at (0,3,0).
            Vector3 cameraFacingPosition = Vector3.Transform(CameraPosition, facingMatrix);
            Vector3 cameraFacingTarget = Vector3.Transform(CameraTarget, facingMatrix);

            Vector3 cameraPosition = Position + cameraFacingPosition;
            Vector3 cameraLookAtVector = Position + cameraFacingTarget;
            
            view = Matrix.CreateLookAt(cameraPosition, cameraLookAtVector, Vector3.Up);            
        }
        #endregion
    }
}
