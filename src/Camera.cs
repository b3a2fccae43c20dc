/*
 * Keeps the camera position used to build the view matrix. Game code calls setPos with a follow
 * target each frame, and update handles the level editor's F-toggled free-look driven by W, A, S
 * and D. getTransformation and getInverseTransformation turn pos, rotation and zoom into matrices
 * that put pos at the centre of the screen. While free-look is on, setPos is ignored, so only the
 * keyboard moves the camera. Both matrix methods store their result in transform.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fenestro {
    public class Camera {
        private readonly float cameraFreelookSpeed = 5f;
        public bool freeMoveToggle; //move camera independent of Player movement
        /// <summary>
        /// Remembers that F is still held, so one press toggles free-look once rather than on every
        /// frame.
        /// </summary>
        private bool previousFPress; //required since this is a toggle
        protected float zoom { get; set; }
        public Matrix transform { get; set; } //transform is used to draw backgrounds at a different rate than the foreground
        public Vector2 pos { get; set; }
        protected float rotation { get; set; }

        public Camera() {
            zoom = 1.0f;
            rotation = 0.0f;
            pos = Vector2.Zero;
        }

        /// <summary>
        /// adds the amount to the current position
        /// </summary>
        /// <param name="amount"></param>
        public void move(Vector2 amount) {
            pos += amount;
        }

        /// <summary>
        /// used to update the camera's position to the specified position
        /// </summary>
        /// <param name="position"></param>
        public void setPos(Vector2 position) {
            if (freeMoveToggle)
            	return;
            // Only Y is reshaped; X follows the target directly. Targets at or above mid-screen (y
            // no more than GAME_HEIGHT/2) are used unchanged.
            float y = position.Y;

            //has been moved up a little above middle, but not enough to reach the top yet, so don't move
            if(y > (WorldControl.game.GAME_HEIGHT/2f) && (y <= (WorldControl.game.GAME_HEIGHT)))
            {
            	// Example with GAME_HEIGHT 720: any y from just above 360 up to 720 becomes 360.
            	y = WorldControl.game.GAME_HEIGHT/2f;
            }

            //is off the bottom, needs to be brought back up to maximum visibility
            if (y > WorldControl.game.GAME_HEIGHT)
            {
            	// With GAME_HEIGHT 720 and y 1440, 360 * (720 / 1440) = 180, so y becomes 1260.
            	float amountOver = y - WorldControl.game.GAME_HEIGHT/2f * ((WorldControl.game.GAME_HEIGHT)/y);
            	y = amountOver;

            }

            pos = new Vector2(position.X, y);
        }


        /// <summary>
        /// updates the camera's zoom/rotation
        /// </summary>
        public void update() {
            //press 'F' to free move (toggle) -> used for easier navigation while in level editor
            if (WorldControl.game.isLevelEditor) {
                KeyboardState k = Keyboard.GetState();
                // Free-look can only be toggled in the level editor, but it stays on if it was
                // left on.
                if (k.IsKeyDown(Keys.F) && !previousFPress) {
                    freeMoveToggle = !freeMoveToggle;
                    previousFPress = true;
                }
            }
            KeyboardState state = Keyboard.GetState();
            // The held flag is cleared on release in every mode, ready for the next press.
            if (state.IsKeyUp(Keys.F))
                previousFPress = false;

            if (freeMoveToggle) {
                // Free-look moves cameraFreelookSpeed pixels per update call, regardless of frame
                // time.
                if (Keyboard.GetState().IsKeyDown(Keys.A))
                    pos -= new Vector2(cameraFreelookSpeed, 0f);
                if (Keyboard.GetState().IsKeyDown(Keys.D))
                    pos += new Vector2(cameraFreelookSpeed, 0f);
                if (Keyboard.GetState().IsKeyDown(Keys.W))
                    pos -= new Vector2(0f, cameraFreelookSpeed);
                if (Keyboard.GetState().IsKeyDown(Keys.S))
                    pos += new Vector2(0f, cameraFreelookSpeed);
            }

        }

        /// <summary>
        /// Calculates the camera's transformation matrix -> use this to translate objects by this to move the objects relative to the camera
        /// </summary>
        /// <param name="graphics"></param>
        /// <returns></returns>
        public Matrix getTransformation(GraphicsDevice graphics) {
            // Moves pos to the origin, rotates and zooms about it, then shifts by half the screen
            // so pos lands at the centre. The editor uses the viewport size; the game uses its
            // fixed GAME_WIDTH and GAME_HEIGHT.
            this.transform =
                Matrix.CreateTranslation(new Vector3(-pos.X, -pos.Y, 0)) *
                Matrix.CreateRotationZ(rotation) *
                Matrix.CreateScale(zoom) *
                Matrix.CreateTranslation(new Vector3(((WorldControl.game.isLevelEditor)? graphics.Viewport.Width: WorldControl.game.GAME_WIDTH) * 0.5f, ((WorldControl.game.isLevelEditor)? graphics.Viewport.Height: WorldControl.game.GAME_HEIGHT) * 0.5f, 0));
            return transform;
        }

        /// <summary>
        /// inverts the camera's transformation matrix -> use this to get the actual point in the world that the point provided relative to the scaled screen is referring to
        /// </summary>
        /// <param name="graphics"></param>
        /// <returns></returns>
        public Matrix getInverseTransformation(GraphicsDevice graphics) {
            // Applies the inverse steps in reverse order to map a screen point back to world
            // space. It also stores the inverse in transform, so transform holds the inverse until
            // getTransformation runs again.
            this.transform =
                Matrix.CreateTranslation(new Vector3(-((WorldControl.game.isLevelEditor)? graphics.Viewport.Width: WorldControl.game.GAME_WIDTH) * 0.5f, -((WorldControl.game.isLevelEditor)? graphics.Viewport.Height: WorldControl.game.GAME_HEIGHT) * 0.5f, 0)) *
                Matrix.CreateScale(1 / zoom) *
                Matrix.CreateRotationZ(-rotation) *
                Matrix.CreateTranslation(new Vector3(pos.X, pos.Y, 0));
            return transform;
        }
    }
}
