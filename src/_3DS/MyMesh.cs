/*
 * Stores one mesh as separate lists of vertices and index triangles, turns them into Direct3D
 * vertex and index buffers, and draws them with an optional effect. The expected order is addVert
 * and addFace, then the setVert* and setFaceSmoothGroup calls, then init once the node position is
 * known, commitToDX once a device is set, and render each frame. render takes the world matrix
 * from the node transform at the given time and feeds the effect from the material, the scene's
 * first light, the view position and the overloaded parameters. Other members copy material values
 * into editor parameters and animate the mesh rolling by its movement.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;


namespace DemoEditor._3DS
{
    /// <summary>
    /// myMesh class representing individual meshes 
    /// </summary>
    public class MyMesh : Node
    {
        /// <summary>
        /// Faces refer to verts by list index; these become 16-bit entries in the index buffer, so
        /// a mesh can address at most 32767 verts.
        /// </summary>
        private List<Face> faces = new List<Face>();
        private List<Vert> verts = new List<Vert>();

        private MyMaterial material;
        private String effectName;
        private VertexBuffer vertexBuffer;
        private IndexBuffer indexBuffer;
        /// <summary>
        /// 0 means not computed yet; getKatamariSize fills it and resetCustomAnimation clears it.
        /// </summary>
        private float cachedKatamariSize = 0;
        private float radius;
        private Matrix localKatamariRotation = Matrix.Identity;
        /// <summary>
        /// Position at the last init or roll call; roll turns the movement since then into
        /// rotation.
        /// </summary>
        private Vector3 lastPosition;
        /// <summary>
        /// Applied in render after the material, light and view values, so an entry named like one
        /// of those replaces it.
        /// </summary>
        private List<Parameter> overloadedParameters = new List<Parameter>();


        /// <summary>
        /// DX usage only!!
        /// used after commitToDX
        /// </summary>
        public VertexBuffer VertexBuffer
        {
            get { return vertexBuffer; }
        }
        /// <summary>
        /// DX usage only!!
        /// used after commitToDX
        /// </summary>
        public IndexBuffer IndexBuffer
        {
            get { return indexBuffer; }
        }

        /// <summary>
        /// material of the mesh
        /// </summary>
        public MyMaterial Material
        {
            get { return material; }
            // A copy is stored, so later edits to the assigned material do not reach the mesh; the
            // value must not be null.
            set { material = value.clone(); }
        }
        /// <summary>
        /// name of the Effect the mesh should use. 
        /// Might be overwritten to use another one in the render-function of the mesh.
        /// </summary>
        public String EffectName
        {
            get { return effectName; }
            set { effectName = value; }
        }
        /// <summary>
        /// returns the absolute maximum radius of the mesh, as computed by init()
        /// </summary>
        public float Radius
        {
            get { return radius; }
        }

        /// <summary>
        /// returns the list of overloaded parameters
        /// </summary>
        public List<Parameter> OverloadedParameters
        {
            get { return overloadedParameters; }
        }
        /// <summary>
        /// initialized a new instance of the MyMesh class
        /// </summary>
        /// <param name="name">name of the mesh</param>
        /// <param name="owner">scene owning the mesh. Needed for the lights and other stuff</param>
        public MyMesh(string name, Scene3D owner)
        {
            this.name = name;
            this.owner = owner;
        }
        /// <summary>
        /// adds a face to the mesh. has to be done before calling commitToDX
        /// </summary>
        /// <param name="v0">vert 0</param>
        /// <param name="v1">vert 1</param>
        /// <param name="v2">vert 2</param>
        public void addFace(short v0, short v1, short v2)
        {
            // Indices are not checked against verts here; calcNormals uses them directly as list
            // indices.
            Face face = new Face();
            face.v0 = v0;
            face.v1 = v1;
            face.v2 = v2;
            faces.Add(face);
        }
        /// <summary>
        /// adds a vert to the mesh. has to be done before calling commitToDX
        /// </summary>
        /// <param name="pos">Position Vector3</param>
        public void addVert(Vector3 pos)
        {
            Vert vert = new Vert();
            vert.pos = new Vector3(pos.X, pos.Y, pos.Z);
            verts.Add(vert);
        }
        /// <summary>
        /// gets number of faces in mesh
        /// </summary>
        /// <returns>faces in mesh</returns>
        public int getFaceCount()
        {
            return faces.Count;
        }
        /// <summary>
        /// gets number of verts in mesh
        /// </summary>
        /// <returns>verts in mesh</returns>
        public int getVertCount()
        {
            return verts.Count;
        }
        /// <summary>
        /// sets one normal for the specified vert
        /// </summary>
        /// <param name="vertIndex">index of vert</param>
        /// <param name="normal">Vector3 normal</param>
        public void setVertNormal(int vertIndex, Vector3 normal)
        {
            // An index at or past verts.Count goes to Helper.errorExit with the mesh name.
            if (vertIndex >= verts.Count)
            {
                Helper.errorExit("VertIndex " + vertIndex + " is not valid in mesh " + Name);
            }

            // Vert is a class, so this updates the stored object in place.
            verts[vertIndex].normal = normal;
        }

        public void setVertColor(int vertIndex, System.Drawing.Color color)
        {
            if (vertIndex >= verts.Count)
            {
                Helper.errorExit("VertIndex " + vertIndex + " is not valid in mesh " + Name);
            }

            verts[vertIndex].color = color;
        }

        public void setVertTexel(int vertIndex, Vector2 tex)
        {
            if (vertIndex >= verts.Count)
            {
                Helper.errorExit("VertIndex " + vertIndex + " is not valid in mesh " + Name);
            }

            verts[vertIndex].tex = tex;
        }

        public void setFaceSmoothGroup(int faceIndex, long smoothGroup)
        {
            if (faceIndex >= faces.Count)
            {
                Helper.errorExit("FaceIndex " + faceIndex + " is not valid in mesh " + Name);
            }

            faces[faceIndex].smoothGroup = smoothGroup;
        }

        /// <summary>
        /// calculates all vert normals using the faces
        /// </summary>
        private void calcNormals()
        {
            //reset all normals
            for (int i = 0; i < faces.Count; i++)
            {
                // The vert normals are summed with += below, so they must start from zero;
                // otherwise a second commitToDX would add to the old sums.
                faces[i].normal.Multiply(0);
            }
            for (int i = 0; i < verts.Count; i++)
            {
                verts[i].normal.Multiply(0);
            }

            //calc all normals of faces
            for (int i = 0; i < faces.Count; i++)
            {
                
                // Unnormalized cross product of (v2 − v0) and (v1 − v0), so larger faces weigh
                // more in the vert sums and the winding decides the side: v0 (0,0,0), v1 (1,0,0),
                // v2 (0,1,0) give (0,0,−1).
                faces[i].normal = Vector3.Cross(
                    verts[faces[i].v2].pos - verts[faces[i].v0].pos,
                    verts[faces[i].v1].pos - verts[faces[i].v0].pos);

                // Each vert collects the normals of all faces using it, which smooths shading
                // across shared verts.
                verts[faces[i].v0].normal += faces[i].normal;
                verts[faces[i].v1].normal += faces[i].normal;
                verts[faces[i].v2].normal += faces[i].normal;
            }

            for (int i = 0; i < verts.Count; i++)
            {
                // Scales each summed normal to unit length for lighting.
                verts[i].normal.Normalize();
            }

        }

        /// <summary>
        /// must be called after mesh is created, but before it is rendered/commited
        /// initializes lastPosition and radius (must only be called once!)
        /// </summary>
        public void init()
        {
            // Radius is the largest distance from the node position to any vert, so position must
            // be set first: verts at (3,4,0) and (1,0,0) around the origin give 5.
            radius = 0;
            foreach (Vert v in verts)
            {
                float dist = (v.pos - position).Length();
                if (dist > radius) radius = dist;
            }
            lastPosition = position;
        }

        /// <summary>
        /// function that creates a DX-mesh that can then be rendered.
        /// MUST be called before any drawing.
        /// </summary>
        public void commitToDX()
        {
            // Empty geometry or a missing device goes to Helper.errorExit before any buffer is
            // created.
            if (faces == null || faces.Count == 0) Helper.errorExit("Mesh " + name + ": faces=null");
            if (verts == null || verts.Count == 0) Helper.errorExit("Mesh " + name + ": verts=null");
            if (device == null) Helper.errorExit("Mesh " + name + ": device=null");

            // Vert normals are rebuilt from the faces on every commit, replacing any given through
            // setVertNormal.
            calcNormals();


            //create VertexBuffer            
            vertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionNormalTextured), verts.Count,
                      device, Usage.WriteOnly,
                      CustomVertex.PositionNormalTextured.Format, Pool.Default);
            //fill VertexBuffer            
            CustomVertex.PositionNormalTextured[] vertdata = (CustomVertex.PositionNormalTextured[])vertexBuffer.Lock(0, 0);
            // Copies position, normal and texture coordinates per vert in list order, so face
            // indices still point at the right entries.
            for (int i = 0; i < verts.Count; i++)
            {
                vertdata[i].Position = verts[i].pos;
                vertdata[i].Normal = verts[i].normal;
                vertdata[i].Tu = verts[i].tex.X;
                vertdata[i].Tv = verts[i].tex.Y;
            }
            vertexBuffer.Unlock();



            //create IndexBuffer
            indexBuffer = new IndexBuffer(typeof(short), faces.Count * 3,
                      device, Usage.WriteOnly, Pool.Default);
            //fill IndexBuffer
            short[] facesdata = (short[])indexBuffer.Lock(0, 0);
            // Three consecutive indices per face in v0, v1, v2 order, matching the TriangleList
            // draw in render.
            for (int i = 0; i < faces.Count; i++)
            {
                facesdata[i * 3] = faces[i].v0;
                facesdata[i * 3 + 1] = faces[i].v1;
                facesdata[i * 3 + 2] = faces[i].v2;
            }
            indexBuffer.Unlock();
        }




        /// <summary>
        /// dumps information about the mesh 
        /// </summary>
        public override void dump()
        {
            base.dump();
            Helper.verboseLine("   " + verts.Count + " verts");
            Helper.verboseLine("   " + faces.Count + " faces");
            if (material != null) Helper.verboseLine("   material \"" + material.Name + "\"");
            else Helper.verboseLine("   material NULL");
            Helper.verboseLine("   effect \"" + effectName + "\"");
            rotationAnimation.dump();

        }

        /// <summary>
        /// is kept just so that old scene3d functions will not break
        /// </summary>
        /// <param name="time"></param>
        /// <param name="effectOverwrite"></param>
        /// <param name="withHierarchy"></param>
        /// <param name="loadMaterial"></param>
        public void render(float time, string effectOverwrite, bool withHierarchy, bool loadMaterial)
        {


            MyEffect e = null;
            Effect usedEffect = null;

            // Binds this mesh's buffers, so commitToDX must have run before render.
            device.SetStreamSource(0, VertexBuffer, 0);
            device.VertexFormat = CustomVertex.PositionNormalTextured.Format;
            device.Indices = IndexBuffer;
            if (loadMaterial)
            {
                if (material != null) material.loadInDX(device);
                else Helper.verboseLine("mesh.render: Mesh " + name + " has no material set");
            }


            // effectOverwrite wins when non-empty; otherwise the mesh's own effect is used. If no
            // effect is found, the mesh is drawn without one in the else branch below.
            if (effectOverwrite != "")
                e = Helper.getEffectByName(effectOverwrite);
            else if (effectName != "")
                e = Helper.getEffectByName(effectName);
            if (e != null)
                usedEffect = e.Effect;




            // Set first because worldViewProjection and worldMatrix below read it back from the
            // device.
            device.Transform.World = this.getTransformation(time);


            if (usedEffect != null)
            {
                // World × view × projection in that order, as Direct3D's row-vector matrices
                // combine.
                e.SetValue("worldViewProjection", (device.Transform.World * device.Transform.View * device.Transform.Projection));
                e.SetValue("worldMatrix", device.Transform.World);
                e.SetValue("time", time);
                // Texture and material values are sent only when the material is being loaded and
                // exists.
                if (loadMaterial && material != null)
                {
                    if (material.Texture0 != null)
                        e.SetValue("texture0", material.Texture0.Texture);
                    if (material.Texture1 != null)
                        e.SetValue("texture1", material.Texture1.Texture);
                    if (material.Texture2 != null)
                        e.SetValue("texture2", material.Texture2.Texture);
                    if (material.BumpMap != null)
                        e.SetValue("bumpmap", material.BumpMap.Texture);
                    if (material.Texture4 != null)
                        e.SetValue("texture4", material.Texture4.Texture);
                    if (material.Texture5 != null)
                        e.SetValue("texture5", material.Texture5.Texture);


                    e.SetValue("ambient", material.Ambient);
                    e.SetValue("diffuse", material.Diffuse);
                    e.SetValue("specular", material.Specular);
                    e.SetValue("glossiness", material.Glossiness);
                    e.SetValue("shininess", material.Shininess);
                }
                // Only the scene's first light feeds the effect, and only when the scene has any
                // light.
                if (owner.Lights.Count > 0)
                {
                    e.SetValue("g_LightPos", new Vector4(owner.Lights[0].Position.X, owner.Lights[0].Position.Y, owner.Lights[0].Position.Z, 1));
                    e.SetValue("g_LightDiffuse", new ColorValue(owner.Lights[0].Color.R, owner.Lights[0].Color.G, owner.Lights[0].Color.B));
                    e.SetValue("lightViewProjection", owner.Lights[0].getViewProjection(time));
                }
                e.SetValue("viewPos", new Vector4(owner.CurrentViewPos.X, owner.CurrentViewPos.Y, owner.CurrentViewPos.Z, 1));

                //set overloaded parameters
                foreach (Parameter p in this.overloadedParameters)
                {
                    // The parameter's super type picks which value is sent; other types are
                    // skipped. Texture parameters look their texture up by the name in ValString.
                    switch (p.getSuperType())
                    {
                        case (int)(Parameter.SuperType.COLOR):
                            e.SetValue(p.Name, p.Color);
                            break;
                        case (int)(Parameter.SuperType.FLOAT):
                            e.SetValue(p.Name, p.ValFloat);
                            break;
                        case (int)(Parameter.SuperType.TEXTURE):
                            e.SetValue(p.Name, Helper.textureManager.getTextureByName(p.ValString).Texture);
                            break;
                    }
                }


                int numPasses;
                // Every effect used here must provide a technique with this name.
                usedEffect.Technique = "tester";
                numPasses = usedEffect.Begin(FX.None);
                for (int pass = 0; pass < numPasses; pass++)
                {
                    usedEffect.BeginPass(pass);

                    // Alpha blending follows Helper.AlphaEnable during the passes, and all four
                    // color channels are written.
                    device.RenderState.AlphaBlendEnable = Helper.AlphaEnable;
                    device.RenderState.ColorWriteEnable = (ColorWriteEnable.Alpha | ColorWriteEnable.Blue | ColorWriteEnable.Green | ColorWriteEnable.Red);

                    // Draws all verts and one triangle per face from the start of the bound
                    // buffers.
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, this.getVertCount(), 0, this.getFaceCount());
                    usedEffect.EndPass();
                }

                usedEffect.End();
            }
            else
            {
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, this.getVertCount(), 0, this.getFaceCount());
            }
            // Alpha blending is turned back on after every draw, whatever Helper.AlphaEnable was.
            device.RenderState.AlphaBlendEnable = true;
        }

        /// <summary>
        /// sets the parameters for the mesh. used by scene3d
        /// </summary>
        /// <param name="parameters">the parameter list to set the values from (needs to have size 23)</param>
        public void setParameters(List<Parameter> parameters)
        {
            // Each entry is filled from the mesh or its material only when its Unbound flag is
            // set, leaving other entries untouched; material must not be null here.
            if (parameters[(int)(Parameter.VertexParam.EFFECT)].Unbound) parameters[(int)(Parameter.VertexParam.EFFECT)].ValString = effectName;

            if (parameters[(int)(Parameter.VertexParam.AMBIENT_COLOR)].Unbound) parameters[(int)(Parameter.VertexParam.AMBIENT_COLOR)].Color = material.Ambient;
            if (parameters[(int)(Parameter.VertexParam.DIFFUSE_COLOR)].Unbound) parameters[(int)(Parameter.VertexParam.DIFFUSE_COLOR)].Color = material.Diffuse;
            if (parameters[(int)(Parameter.VertexParam.SPECULAR_COLOR)].Unbound) parameters[(int)(Parameter.VertexParam.SPECULAR_COLOR)].Color = material.Specular;
            if (parameters[(int)(Parameter.VertexParam.GLOSSINESS)].Unbound) parameters[(int)(Parameter.VertexParam.GLOSSINESS)].ValFloat = material.Glossiness;
            if (parameters[(int)(Parameter.VertexParam.SHININESS)].Unbound) parameters[(int)(Parameter.VertexParam.SHININESS)].ValFloat = material.Shininess;
            if (parameters[(int)(Parameter.VertexParam.OPACITY)].Unbound) parameters[(int)(Parameter.VertexParam.OPACITY)].ValFloat = material.Opacity;
            // The two-sided flag becomes 1 or 0.
            if (parameters[(int)(Parameter.VertexParam.TWO_SIDED)].Unbound) if (material.TwoSided) parameters[(int)(Parameter.VertexParam.TWO_SIDED)].ValFloat = 1; else parameters[(int)(Parameter.VertexParam.TWO_SIDED)].ValFloat = 0;

            // Texture names are copied only when the material has that texture, so an unbound slot
            // without one keeps its value.
            if (parameters[(int)(Parameter.VertexParam.BUMP_MAP)].Unbound && material.BumpMap != null) parameters[(int)(Parameter.VertexParam.BUMP_MAP)].ValString = material.BumpMap.Name;
            if (parameters[(int)(Parameter.VertexParam.REFLECTION_MAP)].Unbound && material.ReflectionMap != null) parameters[(int)(Parameter.VertexParam.REFLECTION_MAP)].ValString = material.ReflectionMap.Name;
            if (parameters[(int)(Parameter.VertexParam.TEXTURE0)].Unbound && material.Texture0 != null) parameters[(int)(Parameter.VertexParam.TEXTURE0)].ValString = material.Texture0.Name;
            if (parameters[(int)(Parameter.VertexParam.TEXTURE1)].Unbound && material.Texture1 != null) parameters[(int)(Parameter.VertexParam.TEXTURE1)].ValString = material.Texture1.Name;
            if (parameters[(int)(Parameter.VertexParam.TEXTURE2)].Unbound && material.Texture2 != null) parameters[(int)(Parameter.VertexParam.TEXTURE2)].ValString = material.Texture2.Name;
            if (parameters[(int)(Parameter.VertexParam.TEXTURE3)].Unbound && material.Texture3 != null) parameters[(int)(Parameter.VertexParam.TEXTURE3)].ValString = material.Texture3.Name;
            if (parameters[(int)(Parameter.VertexParam.TEXTURE4)].Unbound && material.Texture4 != null) parameters[(int)(Parameter.VertexParam.TEXTURE4)].ValString = material.Texture4.Name;
            if (parameters[(int)(Parameter.VertexParam.TEXTURE5)].Unbound && material.Texture5 != null) parameters[(int)(Parameter.VertexParam.TEXTURE5)].ValString = material.Texture5.Name;
            if (parameters[(int)(Parameter.VertexParam.TEXTURE6)].Unbound && material.Texture6 != null) parameters[(int)(Parameter.VertexParam.TEXTURE6)].ValString = material.Texture6.Name;
            if (parameters[(int)(Parameter.VertexParam.TEXTURE7)].Unbound && material.Texture7 != null) parameters[(int)(Parameter.VertexParam.TEXTURE7)].ValString = material.Texture7.Name;

            // The position is written only when all three axes are unbound, so a partly set
            // position is not mixed with the mesh's.
            if (parameters[(int)(Parameter.VertexParam.POSITION_X)].Unbound && parameters[(int)(Parameter.VertexParam.POSITION_Y)].Unbound && parameters[(int)(Parameter.VertexParam.POSITION_Z)].Unbound)
            {
                parameters[(int)(Parameter.VertexParam.POSITION_X)].ValFloat = position.X;
                parameters[(int)(Parameter.VertexParam.POSITION_Y)].ValFloat = position.Y;
                parameters[(int)(Parameter.VertexParam.POSITION_Z)].ValFloat = position.Z;
            }
        }

        /// <summary>
        /// resets the custom animation. used for when showing the custom animation
        /// </summary>
        public override void resetCustomAnimation()
        {
            base.resetCustomAnimation();

            // Forces getKatamariSize to recompute on its next call.
            cachedKatamariSize = 0;
        }

        /// <summary>
        /// returns the katamari size of the object (only relevant for katamari objects, not for the player)
        /// </summary>
        /// <returns></returns>
        public float getKatamariSize()
        {
            // The cache is used only once positive; a mesh whose radii are all 0 recomputes every
            // time.
            if (cachedKatamariSize > 0) return cachedKatamariSize;

            float volume;
            // Cube of this mesh's radius plus the cube of each child's, as a volume measure; the
            // cube root turns it back into a length. Radius 2 alone gives 8 and about 2.0; with
            // one child of radius 2 the sum 16 gives about 2.52. Each child must be a MyMesh,
            // because the loop casts it.
            volume = Radius * Radius * Radius;
            foreach (MyMesh m in children)
            {
                volume += m.Radius * m.Radius * m.Radius;
            }
            cachedKatamariSize = (float)Math.Pow(volume, 0.3333);
            return cachedKatamariSize;
        }

        /// <summary>
        /// for animating the katamari rolling
        /// </summary>
        /// <param name="factor"></param>
        public void roll(float factor)
        {
            // Movement since the last call, pointing from the new position back to the old one.
            Vector3 trans = lastPosition - position;
            // Angle grows with distance and shrinks with size: factor 1, size 2 and distance 1
            // give 4 / 2 / π ≈ 0.64 radians.
            float rot = (float)(factor * 4d / getKatamariSize() / Math.PI * trans.Length());
            // The axis lies in the horizontal plane, across the movement; purely vertical or zero
            // movement gives a zero axis, and no rotation is added.
            Vector3 axis = Vector3.Cross(trans, new Vector3(0, -1, 0));
            if (axis.Length() > 0)
            {
                // The new rotation is multiplied onto the accumulated one, which then replaces the
                // node's rotation matrix.
                localKatamariRotation = localKatamariRotation * Matrix.RotationAxis(axis, rot);
                this.RotationMatrix = localKatamariRotation;
            }
            // Updated even when no rotation was added, so the next call measures only new
            // movement.
            lastPosition = position;
        }

        public List<Parameter> getHLSLParameters()
        {
            // Returns null when the mesh has no effect name or the effect is not found.
            if(effectName!="")
            {
                MyEffect e = Helper.getEffectByName(effectName);
                if (e != null)
                    return e.getParameters();
            }
            return null;
        }
    }
}
