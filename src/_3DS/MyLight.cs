/*
 * Represents a scene light and pushes its color, spot cone, falloff, range and animated target
 * into a Direct3D fixed-function light slot. setToDX picks an evaluation time, evaluates the
 * position animation and, for spotlights, the target animation, writing the results into the
 * position and target fields in place. It then fills device.Lights[index] and commits it with
 * Update. setParameters copies the same fields into a parameter list, but only into entries that
 * are unbound. getViewProjection reads position and target as setToDX last left them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Drawing;

namespace DemoEditor._3DS
{
    public class MyLight : Node
    {
        private Light light;
        public Light Light
        {
            get
            {
                return light;
            }
        }
        private Color  color = Color.White;
        public Color  Color
        {
            get { return this.color ; }
            set { this.color = value; }
        }
        private Vector3 target = Vector3.Empty;
        public Vector3 Target
        {
            get { return this.target; }
            set { this.target = value; }
        }
        private float inner = 80.0f;
        public float Inner
        {
            get { return this.inner; }
            set { this.inner = value; }
        }
        private float outer = 100.0f;
        public float Outer
        {
            get { return this.outer; }
            set { this.outer = value; }
        }
        private float multiplier = 1.0f;
        public float Multiplier
        {
            get { return this.multiplier; }
            set { this.multiplier = value; }
        }
        /// <summary>
        /// A non-positive falloff, like this -1 default, makes setToDX use constant rather than
        /// distance-based attenuation.
        /// </summary>
        private float falloff = -1.0f;
        private float range = 1000.0f;
        public float Range
        {
            get { return this.range; }
            set { this.range = value; }
        }
        public float Falloff
        {
            get { return this.falloff; }
            set { this.falloff = value; }
        }
        private bool isSpotlight = false;
        public bool IsSpotlight
        {
            get { return this.isSpotlight; }
            set { this.isSpotlight = value; }
        }
        protected PositionAnimation targetAnimation = new PositionAnimation();
        public PositionAnimation TargetAnimation
        {
            get { return this.targetAnimation; }
        }

        /// <summary>
        /// Only name, position, color and owner are set here; spotlight flag, cone angles,
        /// multiplier, falloff and range keep their field defaults.
        /// </summary>
        public MyLight(String name, Vector3 pos, Color color, Scene3D owner)
        {
            this.name = name;
            this.position = pos;
            this.color = color;
            this.owner = owner;
        }

        public new void dump()
        {
            base.dump();

            Helper.verboseLine("   target " + target.X + " / " + target.Y + " / " + target.Z);
            Helper.verboseLine("   " + color.ToString());
            Helper.verboseLine("   inner " + inner + " outer " + outer);
            Helper.verboseLine("   multiplier " + multiplier);
            Helper.verboseLine("   falloff " + falloff + " range "  +  range) ;
        }

        public void setToDX(Device device, int index, float time)
        {
            // A boundAnimTime inside [0,1] overrides the caller's time, so a value of 0.5 freezes
            // both animations at 0.5; a negative value leaves the passed time in use.
            if (boundAnimTime >= 0.0f && boundAnimTime <= 1.0f)
            {
                time = boundAnimTime;
            }
            positionAnimation.evaluate(time, ref position);
      
            if (isSpotlight)
            {
                targetAnimation.evaluate(time, ref target);
                device.Lights[index].Type = LightType.Spot;
                // The direction points from the light toward the target, so a position of (0,10,0)
                // and a target of (0,0,0) give (0,-10,0).
                device.Lights[index].Direction = target - position;
                // The cone falloff exponent is fixed at 1, independent of the falloff field, which
                // only drives attenuation below.
                device.Lights[index].Falloff = 1.0f;
                device.Lights[index].InnerConeAngle = Helper.degToRad(inner);
                device.Lights[index].OuterConeAngle = Helper.degToRad(outer);
            }
            else
            {
                device.Lights[index].Type = LightType.Point;
            }

            device.Lights[index].Diffuse  = color;
            device.Lights[index].Specular = color;

            device.Lights[index].Enabled = true;
            device.Lights[index].Position = position;
            // Direct3D scales light by 1/(a0 + a1·d + a2·d²), so this gives linear attenuation.
            // With falloff 50 and multiplier 2, Attenuation1 is 0.01, so the light is at full
            // strength at distance 100 and at half strength at 200.
            if (falloff > 0)
            {
                device.Lights[index].Range = range;
                device.Lights[index].Attenuation0 = 0.0f;
                device.Lights[index].Attenuation1 = 1.0f / (falloff * multiplier);
            }
            else
            {
                // Without falloff, the range is set effectively unbounded at about 1.8e19, and
                // brightness is a constant 1/multiplier. A multiplier of 2 therefore yields
                // Attenuation0 0.5, which doubles the light at every distance.
                device.Lights[index].Range = (float)Math.Sqrt(float.MaxValue);
                device.Lights[index].Attenuation0 = 1.0f / multiplier;
                device.Lights[index].Attenuation1 = 0.0f;
            }
           
            device.Lights[index].Attenuation2 = 0.0f;
            // The values above are only kept on the light until Update commits them to the device.
            device.Lights[index].Update();
        }

          /// <summary>
          /// The list must hold at least 15 entries, since indexes 2 through 14 are read directly;
          /// entries 0 and 1 are not touched. Bound entries are left as they are, so animated or
          /// overridden values win.
          /// </summary>
          public void setParameters(List<Parameter> parameters)
        { 
            if (parameters[2].Unbound)
            {
                parameters[2].Color       = color;
            }

            if (parameters[3].Unbound)
            {
                parameters[3].ValFloat    = multiplier;
            }

            if (parameters[4].Unbound)
            {
                parameters[4].ValFloat    = falloff;
            }

            if (parameters[5].Unbound)
            {
                parameters[5].ValFloat    = range;
            }

            if (parameters[6].Unbound)
            {
                if (isSpotlight)
                {
                    // The spotlight flag is passed as a float, 1 for spot and 0 for point.
                    parameters[6].ValFloat    = 1.0f;
                }
                else
                {
                    parameters[6].ValFloat    = 0.0f;
                }
            }

            if (parameters[7].Unbound)
            {
                parameters[7].ValFloat    = inner;
            }
         
            if (parameters[8].Unbound)
            {
                parameters[8].ValFloat    = outer;
            }

            // The position is written only when all three components are unbound, so a partly
            // bound vector is left entirely to its bindings.
            if (parameters[9].Unbound && parameters[10].Unbound && parameters[11].Unbound)
            {
                parameters[9].ValFloat    = position.X  ;
                parameters[10].ValFloat   = position.Y  ;
                parameters[11].ValFloat   = position.Z  ;
            }

              if (parameters[12].Unbound && parameters[13].Unbound && parameters[14].Unbound)
            {
                parameters[12].ValFloat    = target.X  ;
                parameters[13].ValFloat    = target.Y  ;
                parameters[14].ValFloat    = target.Z  ;
            }
        }

        /// <summary>
        /// For a spotlight, this views from the position toward the target with +Y up. The
        /// projection uses the outer cone angle as field of view, aspect 1, and near and far planes
        /// at 1 and 1000. Point lights fall back to the node's own transformation at the given
        /// time.
        /// </summary>
        public Matrix getViewProjection(float time)
        {
            if (isSpotlight)
            {
                return Matrix.LookAtLH(position, target, new Vector3(0.0f, 1.0f, 0.0f)) * Matrix.PerspectiveFovLH(Helper.degToRad(this.outer), 1.0f, 1.0f, 1000);
            }
            else
            {
                return getTransformation(time);
            }
        }


    }
}
