/*
 * Represents a scene camera whose position, target, field of view and roll follow keyframe
 * animations unless a value was set through its property. Setting one latches a flag that keeps
 * commitToDX from overwriting it until resetCustomAnimation clears the flags. commitToDX evaluates
 * the remaining animations for a normalized time and writes identity world, view and projection
 * matrices to the device. setParameters copies the current values into editor parameters that are
 * unbound, using fixed list indices.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DemoEditor._3DS {
    public class Camera : Node {
        private Vector3 target = Vector3.Empty;
        private float fov = 90f;
        private float rot = 0f;
        private float near = 1f;
        private float far = 1000f;

        protected FloatAnimation fovAnimation = new FloatAnimation();
        protected FloatAnimation rotAnimation = new FloatAnimation();
        protected PositionAnimation targetAnimation = new PositionAnimation();

        protected bool hasCustomTargetPosition = false;
        protected bool hasCustomFOV = false;
        protected bool hasCustomRot = false;

        public Vector3 Target {
            get { return target; }
            // Setting the target stops commitToDX from evaluating targetAnimation, so the value
            // stays fixed until resetCustomAnimation.
            set { target = value; hasCustomTargetPosition = true; }
        }

        public float FOV {
            get { return fov; }
            set { fov = value; hasCustomFOV = true; }
        }

        public float Rot {
            get { return rot; }
            set { rot = value; this.hasCustomRot = true; }
        }

        public float Near {
            get { return near; }
            set { 
                // The near plane is clamped to at least 0.1, so 0.05 or 0 becomes 0.1 and the
                // projection always gets a positive near plane.
                if (value > 0.1f) {
                    this.near = value;
                } else { 
                    this.near = 0.1f;
                }
            }
        }

        public float Far {
            get { return far; }
            set { this.far = value; }
        }

        public FloatAnimation FOVAnimation {
            get { return fovAnimation; }
        }

        public FloatAnimation RotAnimation {
            get { return rotAnimation; }
        }

        public PositionAnimation TargetAnimation {
            get { return targetAnimation; }
        }

        /// <summary>
        /// Fields are assigned directly rather than through the properties, so no custom flag is
        /// set and the animations stay in control; rot and fov are in degrees.
        /// </summary>
        public Camera(string name, Vector3 pos, Vector3 tar, float rot, float fov, Scene3D owner) { //constr
            this.name = name;
            this.position = pos;
            this.target = tar;
            this.fov = fov;
            this.rot = rot;
            this.owner = owner;
        }

        /// <summary>
        /// Declared with new rather than override, so this fuller dump runs only when called
        /// through a Camera-typed reference; a Node reference gets Node.dump.
        /// </summary>
        public new void dump() {
            base.dump();
            Helper.verboseLine("   target " + this.target.X + " / " + this.target.Y + " / " + this.target.Z);
            Helper.verboseLine("   fov " + this.fov);
            Helper.verboseLine("   rot " + this.rot);
            Helper.verboseLine("positionAnimation:");
            this.positionAnimation.dump();
            Helper.verboseLine("targetAnimation:");
            this.targetAnimation.dump();
            Helper.verboseLine("fovAnimation:");
            this.fovAnimation.dump();
            Helper.verboseLine("rotAnimation:");
            this.rotAnimation.dump();
        }

        public void commitToDX(float time, float aspectRatio) {
            this.device.Transform.World = Matrix.Identity;
            // Each animation writes into its field through ref only when no custom value is set,
            // so explicitly set values survive every frame.
            if (!this.hasCustomPosition) {
                this.positionAnimation.evaluate(time, ref this.position);
            }
            if (!this.hasCustomTargetPosition) {
                this.targetAnimation.evaluate(time, ref this.target);
            }
            if (!this.hasCustomFOV) {
                this.fovAnimation.evaluate(time, ref this.fov);
            }
            if (!this.hasCustomRot) {
                this.rotAnimation.evaluate(time, ref this.rot);
            }
            // The view looks from position to target with +Y up, then rolls around the view Z axis
            // by rot degrees converted to radians; rot 90 gives a quarter turn of π/2.
            this.device.Transform.View = 
                Matrix.LookAtLH(this.position, this.target, new Vector3(0, 1, 0))
                * Matrix.RotationAxis(new Vector3(0,0,1), (float)(this.rot/180*Math.PI));
            // fov is in degrees and converted here; Near's setter keeps the near plane at 0.1 or
            // more.
            this.device.Transform.Projection = 
                Matrix.PerspectiveFovLH(Helper.degToRad(fov), Helper.AspectRatio, this.near, this.far);
        }

        /// <summary>
        /// Expects at least twelve parameters in a fixed layout; each value is written only where
        /// its parameter is unbound, and position and target are written as a whole only when all
        /// three of their components are unbound.
        /// </summary>
        public void setParameters(List<Parameter> parameters) {
            if (parameters[2].Unbound) { // FOV
                parameters[2].ValFloat = this.fov;
            }
            if (parameters[3].Unbound) { // ROT
                parameters[3].ValFloat = this.rot;
            }
            if (parameters[4].Unbound) { // NEAR
                parameters[4].ValFloat = this.near;
            }
            if (parameters[5].Unbound) { // FAR
                parameters[5].ValFloat = this.far;
            }
            if (parameters[6].Unbound && parameters[7].Unbound && parameters[8].Unbound) { // POSITION
                parameters[6].ValFloat = this.position.X;
                parameters[7].ValFloat = this.position.Y;
                parameters[8].ValFloat = this.position.Z;
            }
            if (parameters[9].Unbound && parameters[10].Unbound && parameters[11].Unbound) { // TARGET
                parameters[9].ValFloat = this.target.X;
                parameters[10].ValFloat = this.target.Y;
                parameters[11].ValFloat = this.target.Z;
            }
        }

        /// <summary>
        /// Clearing the flags hands target, roll and FOV back to their animations from the next
        /// commitToDX on.
        /// </summary>
        public new void resetCustomAnimation() {
            base.resetCustomAnimation();
            this.hasCustomTargetPosition = false;
            this.hasCustomRot = false;
            this.hasCustomFOV = false;
        }

    }
}
