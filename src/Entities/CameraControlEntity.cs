/*
 * A rectangular zone that takes control of the camera while the player's position is inside it. It
 * either snaps the camera to targetPos or blends between the camera's current position and
 * targetPos across strips at the left and right edges. onlyX and onlyY each leave one camera axis
 * untouched. instantY puts targetPos.Y into the blend's starting point, so Y lands on the target
 * with no blending. Apart from an optional bounding box, nothing is drawn.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using System.ComponentModel;

namespace Fenestro.Entities
{
    public class CameraControlEntity : Entity
    {
        [Category("Target Position")]
        [Description("Target position of the camera when the player is inside this camera control entity.")]
        public Vector2 targetPos { get; set; } // camera position inside the entity

        [Category("Interpolate")]
        [Description("Whether to interpolate the camera position or abruptly move it.")]
        public bool interpolate { get; set; } // whether to interpolate on the way into this entity

        [Category("Only X")]
        [Description("Whether to affect the Y position of the camera or not.")]
        public bool onlyX { get; set; }

        [Category("Only Y")]
        [Description("Whether to affect the X position of the camera or not.")]
        public bool onlyY { get; set; }


        [Category("Instant Y")]
        [Description("Whether to interpolate the Y position or simply set it")]
        public bool instantY { get; set; }

        [Category("Left Interpolation Offset")]
        [Description("End value offset in pixels to interpolate TO THE TARGET POSITION (default width/2).")]
        public float leftInterpolationOffset { get; set; }
        [Category("Right Interpolation Offset")]
        [Description("Start value offset in pixels to interpolate BACK TO THE PLAYER POSITION (default width/2).")]
        public float rightInterpolationOffset { get; set; }

        public CameraControlEntity() { }

        public CameraControlEntity(int width, int height,
            Vector2 targetPos, bool interpolate, Vector2 position, String p)
            : base(position, p)
        {
            this.targetPos = targetPos;
            this.interpolate = interpolate;
            this.width = width;
            this.height = height;

            // Integer division: a width of 101 gives 50. With these defaults, the left blend
            // covers the left half of the zone and the right blend covers the right half.
            this.leftInterpolationOffset = width / 2;
            this.rightInterpolationOffset = width / 2;
        }

        public override void update(float dt)
        {
            Vector2 targetPosition = WorldControl.game.player.pos;
            // The camera position is read fresh each frame, so every blend starts from wherever
            // the previous frame left the camera, and the motion compounds over frames.
            Vector2 camPosition = WorldControl.game.camera.pos;

            if (instantY)
            {
                camPosition = new Vector2(camPosition.X, targetPos.Y);
            }

            // The box is centred on pos and includes its edges. Outside it, the camera is not
            // touched at all.
            if (targetPosition.X >= pos.X - (width / 2.0f) && targetPosition.X <= pos.X + (width / 2.0f) &&
                targetPosition.Y >= pos.Y - (height / 2.0f) && targetPosition.Y <= pos.Y + (height / 2.0f))
            {
                if (!interpolate)
                {
                    // onlyY keeps the camera's X and onlyX keeps its Y. If both are set, the
                    // camera does not move.
                    WorldControl.game.camera.pos = new Vector2(onlyY ? camPosition.X : targetPos.X, onlyX ? camPosition.Y : targetPos.Y);
                }
                else
                {
                    // The full target is written first. Either strip below may then overwrite it,
                    // and the right strip wins if both apply.
                    WorldControl.game.camera.pos = new Vector2(onlyY ? camPosition.X : targetPos.X, onlyX ? camPosition.Y : targetPos.Y);

                    if (targetPosition.X < pos.X - (width / 2.0f) + leftInterpolationOffset && leftInterpolationOffset > 0.0f)
                    {
                        // Alpha runs from 0 at the left edge to 1 at the strip's end. For example,
                        // with pos.X 500, width 200 and offset 100, the left edge is at 400, and a
                        // player at 425 gives 0.25, a quarter of the way from the camera to the
                        // target.
                        float alpha = (targetPosition.X - (pos.X - (width / 2.0f))) / leftInterpolationOffset;
                        Vector2 intp = (targetPos - camPosition) * alpha + camPosition;
                        WorldControl.game.camera.pos = new Vector2(onlyY ? camPosition.X : intp.X, onlyX ? camPosition.Y : intp.Y);
                    }

                    if (targetPosition.X > pos.X - (width / 2.0f) + rightInterpolationOffset && rightInterpolationOffset < width)
                    {
                        // Alpha runs from 0 where the right strip starts to 1 at the right edge,
                        // moving from the target back toward the camera. In the same example, a
                        // player at 575 gives (575 - 500) / 100 = 0.75. A player exactly at 500
                        // matches neither strip and gets the full target.
                        float alpha = (targetPosition.X - ((pos.X - (width / 2.0f)) + rightInterpolationOffset)) / (width - rightInterpolationOffset);
                        Vector2 intp = (camPosition - targetPos) * alpha + targetPos;
                        WorldControl.game.camera.pos = new Vector2(onlyY ? camPosition.X : intp.X, onlyX ? camPosition.Y : intp.Y);
                    }
                }
            }
        }

        public override void draw(SpriteBatch b)
        {
            if (drawBoundingBoxFlag) drawBoundingBox(b);
        }

        /// <summary>
        /// Nothing is loaded, since only the bounding box is ever drawn.
        /// </summary>
        public override void loadContent(ContentManager content, GraphicsDevice g)
        {
        }
    }
}
