/*
 * Holds the transform state shared by scene objects: a fixed matrix, a pivot, animatable position,
 * scale and rotation, and a parent link. getTransformation evaluates the animations for a
 * normalized time, unless a value was set through its property or the node is pinned by
 * BoundAnimTime, and composes the node's matrix with its ancestors' by calling
 * getParentTransformation up the parent chain. Evaluation writes animated position and scale back
 * into the fields. resetCustomAnimation clears the custom flags so the animations take over again.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DemoEditor._3DS {
    public class Node {

        protected string name = "";
        protected Matrix transformation = Matrix.Identity;
        protected Vector3 position = Vector3.Empty;
        protected Vector3 scale = new Vector3(1f, 1f, 1f);
        protected Vector3 rotationAxis = new Vector3(0f, 1f, 0f);
        protected float rotationAngle = 0f;
        protected Vector3 pivot = Vector3.Empty;
        /// <summary>
        /// -1 leaves the node unpinned; a value from 0 to 1 replaces the time passed to every
        /// evaluation, so 0.5 freezes the node at mid-animation.
        /// </summary>
        protected float boundAnimTime = -1f;

        protected List<Node> children = new List<Node>();
        protected Node parent;

        protected Device device;
        protected Scene3D owner;

        protected PositionAnimation positionAnimation = new PositionAnimation();
        protected RotationAnimation rotationAnimation = new RotationAnimation();
        protected ScaleAnimation scaleAnimation = new ScaleAnimation();

        /// <summary>
        /// Multiplied between the node's translation and its parent's transform whenever a parent
        /// is set; identity unless assigned.
        /// </summary>
        protected Matrix localKatamariInv = Matrix.Identity;
        /// <summary>
        /// Applied before the animated or custom rotation in every evaluation.
        /// </summary>
        protected Matrix localRotationMatrix = Matrix.Identity;

        protected bool hasCustomPosition = false;
        protected bool hasCustomScale = false;
        protected bool hasCustomRotation = false;

        /// <summary>
        /// Overwritten by each getTransformation or getParentTransformation call.
        /// </summary>
        protected Matrix lastUsedRotationMatrix;

        public string Name { // snon
            get { return name; }
            set { name = value; }
        }

        public Matrix Transformation { // smon
            get { return transformation; }
            set { transformation = value; }
        }

        public Vector3 Position { // smon
            get { return position; }
            // Setting the position stops positionAnimation from being evaluated until
            // resetCustomAnimation; Scale and the two rotation properties latch their own flags
            // the same way, while Pivot and Transformation do not.
            set { position = value; this.hasCustomPosition = true; }
        }

        public Node Parent { // smon
            get { return parent; }
            set { parent = value; }
        }

        public Device Device { // snon
            get { return device; }
            set { this.device = value; }
        }

        public Vector3 Pivot { // smon
            get { return pivot; }
            set { pivot = value; }
        }

        public Vector3 Scale { // smon
            get { return scale; }
            set { scale = value; this.hasCustomScale = true; }
        }

        public Vector3 RotationAxis { // smon
            get { return rotationAxis; }
            set { rotationAxis = value; this.hasCustomRotation = true; }
        }

        public float RotationAngle { // smon
            get { return rotationAngle; }
            set { rotationAngle = value; this.hasCustomRotation = true; }
        }

        /// <summary>
        /// Write-only; the value is used only inside the rotation composed during evaluation.
        /// </summary>
        public Matrix RotationMatrix { // s---
            set { localRotationMatrix = value; }
        }

        public float BoundAnimTime { 
            get { return boundAnimTime; }
            set { boundAnimTime = value; }
        }

        public PositionAnimation PositionAnimation { // snon
            get { return positionAnimation; }
        }

        public RotationAnimation RotationAnimation { // snon
            get { return rotationAnimation; }
        }

        public ScaleAnimation ScaleAnimation { // snon
            get { return scaleAnimation; }
        }

        public Matrix LocalKatamariInv { // smon
            get { return localKatamariInv; }
            set { localKatamariInv = value; }
        }

        public Matrix getTransformation(float time) {
            if (boundAnimTime >= 0f && boundAnimTime <= 1.0f) {
                time = boundAnimTime;
            }
            if (!this.hasCustomPosition) {
                this.positionAnimation.evaluate(time, ref this.position);
            }
            if (!this.hasCustomRotation) {
                // With no custom rotation the animation yields the matrix; otherwise axis and
                // angle are used, the angle in radians as Matrix.RotationAxis expects.
                this.lastUsedRotationMatrix = this.localRotationMatrix * this.rotationAnimation.evaluate(time);
            } else {
                this.lastUsedRotationMatrix =  this.localRotationMatrix * Matrix.RotationAxis(this.rotationAxis, this.rotationAngle);
            }
            if(!this.hasCustomScale) {
                this.scaleAnimation.evaluate(time, ref this.scale);
            }
            // Direct3D composes row vectors left to right, so a point goes through transformation,
            // is shifted so the pivot sits at the origin, scaled, rotated, moved to position, then
            // through localKatamariInv and the parent chain. With pivot (1, 0, 0), the point (1,
            // 0, 0) reaches the origin before scaling, so scale and rotation act about the pivot.
            if (this.parent != null) {
                return transformation * Matrix.Translation(-pivot) * Matrix.Scaling(this.scale)
                    * this.lastUsedRotationMatrix * Matrix.Translation(this.position)
                    * this.localKatamariInv * parent.getParentTransformation(time);
            } else {
                return transformation * Matrix.Translation(-pivot) * Matrix.Scaling(this.scale)
                    * this.lastUsedRotationMatrix * Matrix.Translation(this.position);
            }
        }

        /// <summary>
        /// Same evaluation as getTransformation but without transformation and the pivot shift, so
        /// an ancestor contributes only its animated scale, rotation and position. Each ancestor
        /// applies its own BoundAnimTime, which then carries on to its own ancestors.
        /// </summary>
        public Matrix getParentTransformation(float time) {
            if (boundAnimTime >= 0f && boundAnimTime <= 1.0f) {
                time = boundAnimTime;
            }
            if (!this.hasCustomPosition) {                
                this.positionAnimation.evaluate(time, ref this.position);
            }
            if (!this.hasCustomRotation) {
                this.lastUsedRotationMatrix = this.localRotationMatrix * this.rotationAnimation.evaluate(time);
            } else {
                this.lastUsedRotationMatrix =  this.localRotationMatrix * Matrix.RotationAxis(this.rotationAxis, this.rotationAngle);
            }
            if (!this.hasCustomScale) {
                this.scaleAnimation.evaluate(time, ref this.scale);
            }
            if (this.parent != null) {
                return Matrix.Scaling(this.scale) 
                    * this.lastUsedRotationMatrix * Matrix.Translation(this.position) 
                    * this.localKatamariInv * parent.getParentTransformation(time);
            } else {
                return Matrix.Scaling(this.scale) 
                    * this.lastUsedRotationMatrix * Matrix.Translation(this.position);
            }
        }

        public virtual void dump() {
            Helper.verboseLine("\"" + this.name + "\"");
            if (this.parent != null) {
                Helper.verboseLine("   parent \"" + this.parent.Name + "\"");
            } else {
                Helper.verboseLine("   parent=null");
            }
            Helper.verboseLine("   position " + this.position.X + " / " + this.position.Y + " / " + this.position.Z);
            Helper.verboseLine("   pivot " + this.pivot.X + " / " + this.pivot.Y + " / " + this.pivot.Z);
        }

        public void addChild(Node child) {
            children.Add(child);
        }

        public void removeChild(Node child) {
            // Remove takes out only the first match, so a child added twice stays listed once.
            if (children.Contains(child)) {
                children.Remove(child);
            }
        }

        /// <summary>
        /// From the next evaluation on, the animations drive position, rotation and scale again,
        /// and position and scale fields are overwritten by their animated values.
        /// </summary>
        public virtual void resetCustomAnimation() {
            this.hasCustomPosition = false;
            this.hasCustomRotation = false;
            this.hasCustomScale = false;
        }

    }
}
