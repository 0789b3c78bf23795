/*
 * Holds a material's colors, scalar settings, flags and ten texture slots, exposed as properties
 * for a property grid; the Direct3D Material and the name are hidden from the grid. loadInDX
 * copies the colors, opacity and glossiness into the Direct3D material, installs it on the device
 * and sets the cull mode from the two-sided flag. dump writes the fields and texture names to the
 * log. clone gives a copy that shares its texture objects with the source.
 */
using Microsoft.DirectX.Direct3D;
using System.ComponentModel;
using System.Drawing;

namespace DemoEditor._3DS
{
    public class MyMaterial
    {
        /// <summary>
        /// Filled only by loadInDX; until then the Material property returns the default value.
        /// </summary>
        private Microsoft.DirectX.Direct3D.Material material;
        private string name = "";
        
        [Browsable(false)]
        public Microsoft.DirectX.Direct3D.Material Material
        {
            get { return material; }
        }
        [Browsable(false)]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        //--------------
        // visible for property grid

        private Color ambient = Color.Black;
        public Color Ambient
        {
            get { return ambient; }
            set { ambient = value; }
        }
        private Color diffuse = Color.White;
        public Color Diffuse
        {
            get { return diffuse; }
            set { diffuse = value; }
        }
        private Color specular = Color.White;
        public Color Specular
        {
            get { return specular; }
            set { specular = value; }
        }
        /// <summary>
        /// Passed to Direct3D as the specular sharpness in loadInDX. Shininess is stored and
        /// dumped, but loadInDX does not read it.
        /// </summary>
        private float glossiness;
        public float Glossiness
        {
            get { return glossiness; }
            set { glossiness = value; }
        }
        private float shininess;
        public float Shininess
        {
            get { return shininess; }
            set { shininess = value; }
        }
        /// <summary>
        /// Expected between 0 and 1, because loadInDX scales it by 255 into the diffuse alpha, and
        /// Color.FromArgb throws for a result outside 0 to 255.
        /// </summary>
        private float opacity;
        public float Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }
        private bool twoSided;
        public bool TwoSided
        {
            get { return twoSided; }
            set { twoSided = value; }
        } 
        /// <summary>
        /// Stored for the grid and for copies; neither dump nor loadInDX reads it.
        /// </summary>
        private bool envMapped;
        public bool EnvMapped
        {
            get { return envMapped; }
            set { envMapped = value; }
        }

        /// <summary>
        /// Texture slots 0 to 7 plus the bump and reflection maps. Any of them may be null, and
        /// dump prints "=null" for empty ones.
        /// </summary>
        private MyTexture texture0;
        public MyTexture Texture0
        {
            get { return texture0; }
            set { texture0 = value; }
        }
        private MyTexture texture1;
        public MyTexture Texture1
        {
            get { return texture1; }
            set { texture1 = value; }
        } 
        private MyTexture texture2;
        public MyTexture Texture2
        {
            get { return texture2; }
            set { texture2 = value; }
        }
        private MyTexture texture3;
        public MyTexture Texture3
        {
            get { return texture3; }
            set { texture3 = value; }
        }
        private MyTexture texture4;
        public MyTexture Texture4
        {
            get { return texture4; }
            set { texture4 = value; }
        }
        private MyTexture texture5;
        public MyTexture Texture5
        {
            get { return texture5; }
            set { texture5 = value; }
        }
        private MyTexture texture6;
        public MyTexture Texture6
        {
            get { return texture6; }
            set { texture6 = value; }
        }
        private MyTexture texture7;
        public MyTexture Texture7
        {
            get { return texture7; }
            set { texture7 = value; }
        }
        private MyTexture bumpMap;
        public MyTexture BumpMap
        {
            get { return bumpMap; }
            set { bumpMap = value; }
        }
        private MyTexture reflectionMap;
        public MyTexture ReflectionMap
        {
            get { return reflectionMap; }
            set { reflectionMap = value; }
        }

        public MyMaterial(string name)
        {
            this.name = name;
        }
        /// <summary>
        /// MemberwiseClone is shallow: the copy gets its own color, number and flag values but the
        /// same MyTexture objects, so changes made inside a shared texture show in both materials.
        /// </summary>
        public MyMaterial clone()
        {
            return (MyMaterial)MemberwiseClone();
        }
        public void dump()
        {
            // Writes one header line with the quoted name, then one indented line per setting.
            Helper.verboseLine("\"" + name + "\"");
            Helper.verboseLine("   ambient " + ambient.ToString());
            Helper.verboseLine("   diffuse " + diffuse.ToString());
            Helper.verboseLine("   specular " + specular.ToString());
            Helper.verboseLine("   glossiness " + glossiness);
            Helper.verboseLine("   shininess " + shininess);
            Helper.verboseLine("   opacity " + opacity);
            Helper.verboseLine("   twoSided " + twoSided);
            if (texture0 != null)
                Helper.verboseLine("   texture0 " + texture0.Name);
            else Helper.verboseLine("   texture0=null");
            if (texture1 != null)
                Helper.verboseLine("   texture1 " + texture1.Name);
            else Helper.verboseLine("   texture1=null");
            if (texture2 != null)
                Helper.verboseLine("   texture2 " + texture2.Name);
            else Helper.verboseLine("   texture2=null");
            if (texture3 != null)
                Helper.verboseLine("   texture3 " + texture3.Name);
            else Helper.verboseLine("   texture3=null");
            if (texture4 != null)
                Helper.verboseLine("   texture4 " + texture4.Name);
            else Helper.verboseLine("   texture4=null");
            if (texture5 != null)
                Helper.verboseLine("   texture5 " + texture5.Name);
            else Helper.verboseLine("   texture5=null");
            if (texture6 != null)
                Helper.verboseLine("   texture6 " + texture6.Name);
            else Helper.verboseLine("   texture6=null");
            if (texture7 != null)
                Helper.verboseLine("   texture7 " + texture7.Name);
            else Helper.verboseLine("   texture7=null");
            if (bumpMap != null)
                Helper.verboseLine("   bumpMap " + bumpMap.Name);
            else Helper.verboseLine("   bumpMap=null");
            if (reflectionMap != null)
                Helper.verboseLine("   reflectionMap " + reflectionMap.Name);
            else Helper.verboseLine("   reflectionMap=null");
        }

        public void loadInDX(Device device)
        {
            material.Ambient = ambient;
            // Opacity becomes the alpha of the diffuse color while the diffuse RGB is kept. For
            // example, 0.5 gives (int)127.5, which is 127.
            material.Diffuse = Color.FromArgb((int)(opacity * 255), diffuse.R, diffuse.G, diffuse.B);
            material.Specular = specular;
            material.SpecularSharpness = glossiness;
            // Assigned only after every field above is filled, so the device receives the complete
            // material.
            device.Material = material;
            if (twoSided)
            {
                // Two-sided materials turn culling off so both faces draw; otherwise faces with
                // clockwise winding are culled. Either way, the device keeps this cull mode for
                // later draws until something else sets it.
                device.RenderState.CullMode = Cull.None;
            }
            else
            {
                device.RenderState.CullMode = Cull.Clockwise;
            }
        }
    }
}
