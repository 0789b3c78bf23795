/*
 * Holds the meshes, lights, cameras and materials of a scene loaded from a 3DS file and runs named
 * commands on them against a Direct3D device. fx is the entry point: it routes a command name to a
 * private handler, and each handler reads a positional Parameter list in which index 1 usually
 * names the target and many later values apply only when bound. Mesh handlers find their targets
 * through getMeshesByName, whose queries join substring terms with '+' and '-' and use '#' to
 * match material names. Rendering first sets device state and the camera in setupRender and then
 * draws meshes. The katamari handlers attach meshes to a parent, and detach them, while the scene
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using DemoEditor._3DS;

namespace DemoEditor
{
    /// <summary>
    /// A Scene filled from a 3DS file through Loader3DS. Its public lists are handed out by
    /// reference, so code holding them sees the scene's changes and can make its own.
    /// </summary>
    public class Scene3D : Scene
    {
        /// <summary>
        /// Meshes in list order. render and getMeshEnum follow this order, and load3DS links
        /// parents to children among them after loading.
        /// </summary>
        List<MyMesh> meshes = new List<MyMesh>();
        List<MyLight> lights = new List<MyLight>();
        List<Camera> cameras = new List<Camera>();
        List<MyMaterial> materials = new List<MyMaterial>();
        /// <summary>
        /// Direct3D device given at construction. It is passed on to scenes that load3DS creates
        /// and to the ad-hoc camera in setupRender, which also sets its render state.
        /// </summary>
        Device device;
        /// <summary>
        /// Receives new Scene3D instances through addScene when a load runs, and is handed on to
        /// each scene created here.
        /// </summary>
        TrackBar owner;
        /// <summary>
        /// Created in the constructor with this scene as its argument. load3DS and reload both use
        /// it.
        /// </summary>
        Loader3DS loader3DS;
        /// <summary>
        /// Camera position from the most recent setupRender call. It stays at the origin until a
        /// render has run.
        /// </summary>
        Vector3 currentViewPos = new Vector3();

        /// <summary>
        /// Returns the live list, not a copy. A list obtained here stops being the scene's list
        /// once resetAll replaces the fields.
        /// </summary>
        public List<MyMesh> Meshes { get { return meshes; } }
        public List<MyLight> Lights { get { return lights; } }
        public List<Camera> Cameras { get { return cameras; } }
        public List<MyMaterial> Materials { get { return materials; } }
        public Device Device { get { return device; } }
        /// <summary>
        /// Vector3 is a value type, so callers get a snapshot that later setupRender calls do not
        /// change.
        /// </summary>
        public Vector3 CurrentViewPos { get { return currentViewPos; } }

        public Scene3D(Device deviceIn, TrackBar owner)
        {
            // The name "Scene3D" marks a scene with nothing loaded yet. fx tests for it on
            // load3DS, and load3DS replaces it with the file name.
            name = "Scene3D";
            device = deviceIn;
            loader3DS = new Loader3DS( this);
            this.owner = owner;
        }

        /// <summary>
        /// Replaces the four lists with new empty ones rather than clearing them, so lists handed
        /// out earlier keep their old contents. The loader, device, owner, name and view position
        /// stay as they are.
        /// </summary>
        public void resetAll()
        {
            meshes = new List<MyMesh>();
            lights = new List<MyLight>();
            cameras = new List<Camera>();
            materials = new List<MyMaterial>();
        }


        /// <summary>
        /// Routes a command name to its handler, case-sensitively. An unknown name is only logged.
        /// Every handler receives the same positional Parameter list plus the current time and the
        /// frame delta.
        /// </summary>
        public override void  fx(string fxName, List<Parameter> parameters, double time, float deltaTime)
        {
            switch (fxName)
            {
                case "load3DS":
                    // A scene keeps the name "Scene3D" only until its first load. Example: the
                    // first load3DS on a fresh scene loads into it, renames it and adds a blank
                    // Scene3D to the owner. A later load3DS on the renamed scene builds a new
                    // scene and recurses into it. There the name test passes, so that call loads
                    // the file and adds yet another blank scene, and then the loaded scene itself
                    // is added.
                    if (name == "Scene3D")
                    {
                        load3DS(parameters, time, deltaTime);
                        // add new scene
                        owner.addScene(new Scene3D(device, owner));
                    }
                    else
                    {
                        Scene3D newScene = new Scene3D(device, owner);
                        newScene.fx(fxName, parameters, time, deltaTime);
                        owner.addScene(newScene);
                    }
                    break;
                case "render":
                    render(parameters, time, deltaTime);
                    break;
                case "renderParticleSystem":
                    renderParticleSystem(parameters, time, deltaTime);
                    break;
                case "changeMesh":
                    changeMesh(parameters, time, deltaTime);
                    break;
                case "changeMeshParams":
                    changeMeshParams(parameters, time, deltaTime);
                    break;
                case "changeLight":
                    changeLight(parameters, time, deltaTime);
                    break;
                case "changeCamera":
                    changeCamera(parameters, time, deltaTime);
                    break;
                case "moveMesh":
                    moveMesh(parameters, time, deltaTime);
                    break;
                case "moveMeshIncremental":
                    moveMeshIncremental(parameters, time, deltaTime);
                    break;
                case "rotateMesh":
                    rotateMesh(parameters, time, deltaTime);
                    break;
                case "scaleMesh":
                    scaleMesh(parameters, time, deltaTime);
                    break;
                case "bindAnimTime":
                    bindAnimTime(parameters, time, deltaTime);
                    break;
                case "katamariGlueObjects":
                    katamariGlueObjects(parameters, time, deltaTime);
                    break;
                case "katamariUnglue":
                    katamariUnglue(parameters, time, deltaTime);
                    break;
                case "rollObject":
                    rollObject(parameters, time, deltaTime);
                    break;



                default:
                    Helper.verboseLine("Function " + fxName + " doesn't exist in " + this.GetType().Name);
                    break;
            }
        }

        /// <summary>
        /// Writes the counts and each object's own dump through Helper.verboseLine, in the order
        /// meshes, lights, cameras, materials.
        /// </summary>
        public void dump()
        {
            Helper.verboseLine("================ DUMP =================");
            Helper.verboseLine("=== " + meshes.Count + " meshes ===");
            foreach (MyMesh mesh in meshes)
            {
                mesh.dump();
            }
            Helper.verboseLine("=== " + lights.Count + " lights ===");
            foreach (MyLight light in lights)
            {
                light.dump();
            }
            Helper.verboseLine("=== " + cameras.Count + " cameras ===");
            foreach (Camera camera in cameras)
            {
                camera.dump();
            }
            Helper.verboseLine("=== " + materials.Count + " materials ===");
            foreach (MyMaterial material in materials)
            {
                material.dump();
            }
            Helper.verboseLine("============= END OF DUMP =============");
        }

        /// <summary>
        /// Orders two meshes by material name with string.CompareTo, which is culture-sensitive. It
        /// fits List&lt;MyMesh&gt;.Sort as a Comparison. Sorted that way, meshes that share a
        /// material sit together, which lets render skip material setup between them.
        /// </summary>
        private int compareMeshesByMaterial(MyMesh x, MyMesh y)
        {
            return x.Material.Name.CompareTo(y.Material.Name);
        }

        /// <summary>
        /// Expects the file name at index 1. The loader was given this scene at construction, and
        /// after it returns, the loops below work on whatever the meshes list then holds.
        /// </summary>
        private void load3DS(List<Parameter> parameters, double time, float deltaTime)
        {

            string fileName = parameters[1].ValString;
            loader3DS.load(fileName);
            Helper.verboseLine("Successfully loaded " + fileName);
            name = fileName; // change it to scene name
            // Turns each mesh's Parent reference into a child entry on that parent by testing
            // every pair, n squared comparisons. A mesh whose Parent is not in the list gets no
            // entry. This runs before init, so each mesh already has its children when it is
            // initialised.
            for (int i = 0; i < meshes.Count; i++)
            {
                for (int j = 0; j < meshes.Count; j++)
                {
                    if (meshes[i].Parent == meshes[j])
                    {
                        meshes[j].addChild(meshes[i]);
                    }
                }
            }

            foreach (MyMesh mesh in meshes)
            {
                mesh.init();
            }
        }

        /// <summary>
        /// Returns the first mesh whose name equals the query ignoring case, or null when none
        /// matches or the scene is empty. ToLower uses the current culture.
        /// </summary>
        public MyMesh getMeshByName(string name)
        {
            if (meshes.Count == 0) 
            {
                Helper.verboseLine("getMeshByName: Scene " + name + " has no meshes");
                return null;
            }
            for (int i = 0; i < meshes.Count; i++)
            {
                if (meshes[i].Name.ToLower() == name.ToLower())
                {
                    return meshes[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves one term of a getMeshesByName query. A term starting with '#' matches meshes
        /// whose material name contains the rest of the term, skipping meshes without a material.
        /// Any other term matches mesh names by substring. Both ignore case. An empty term goes to
        /// the name branch, where Contains("") is true, so it matches every mesh.
        /// </summary>
        private List<MyMesh> getMeshesByNameSingle(string name)
        {
            List<MyMesh> retMeshes = new List<MyMesh>();

            // The empty-string test keeps name[0] from throwing. A lone "#" leaves an empty
            // substring and so matches every mesh that has a material.
            if ((name != "") &&
                (name[0] == '#'))
            {
                // we're searching for material name
                for (int i = 0; i < meshes.Count; i++)
                {
                    if (meshes[i].Material != null)
                        if (meshes[i].Material.Name.ToLower().Contains(name.Substring(1).ToLower()))
                        {
                            retMeshes.Add(meshes[i]);
                        }
                }
            }
            else
            {
                // we're going to search for mesh names
                for (int i = 0; i < meshes.Count; i++)
                {
                    if (meshes[i].Name.ToLower().Contains(name.ToLower()))
                    {
                        retMeshes.Add(meshes[i]);
                    }
                }
            }

            return retMeshes;
        }

        /// <summary>
        /// Evaluates a query of terms joined by '+' (add) and '-' (remove), left to right. The
        /// result holds no duplicates and keeps the order in which meshes were first added.
        /// </summary>
        public List<MyMesh> getMeshesByName(string name)
        {
            // An empty list comes back when the scene has no meshes, so callers that test only
            // Count, such as changeMesh, moveMesh, renderParticleSystem and the katamari
            // functions, find nothing to change.
            if (meshes.Count == 0)
            {
                Helper.verboseLine("getMeshesByName: Scene " + name + " has no meshes");
                return new List<MyMesh>();
            }

            List<MyMesh> retMeshes = new List<MyMesh>();
            List<MyMesh> termMeshes;
            // The capture group makes Split keep the operators as their own elements. Example:
            // "car+wheel-#glass" splits into "car", "+", "wheel", "-", "#glass". The result is the
            // car and wheel meshes minus those whose material name contains glass.
            Regex r = new Regex(@"([\+\-])"); // split it on plus or minus
            // Starting with '+' makes the first term an addition to the empty result. A leading
            // operator yields an empty first term, which matches every mesh. So "-wheel" gives all
            // meshes except those containing wheel, and a trailing "+" likewise adds every mesh.
            string curOperator = "+";
            // Terms and operators alternate in the split output, and each term uses the operator
            // seen last.
            foreach (string s in r.Split(name))
            {
                if (s == "+" || s == "-")
                {
                    curOperator = s;
                    continue;
                }
                termMeshes = getMeshesByNameSingle(s);

                // now process the resulting list
                if (curOperator == "+")
                {
                    foreach (MyMesh m in termMeshes)
                    {
                        // The Contains test keeps each mesh once even when several terms match it,
                        // at a linear cost per test.
                        if (!retMeshes.Contains(m))
                        {
                            retMeshes.Add(m);
                        }
                    }
                }
                else
                {
                    // A '-' removes only what earlier terms collected, and a later '+' can add the
                    // same meshes back. Example: "-a+a" ends with every mesh.
                    foreach (MyMesh m in termMeshes)
                    {
                        if (retMeshes.Contains(m))
                        {
                            retMeshes.Remove(m);
                        }
                    }
                }
            }
            return retMeshes;
        }

        /// <summary>
        /// Exact, case-insensitive match, and the first camera with that name wins. setupRender
        /// relies on the null result to fall back to a camera built from parameters.
        /// </summary>
        public Camera getCameraByName(string name)
        {
            if (cameras.Count == 0)
            {
                Helper.verboseLine("getCameraByName: Scene " + name + " has no cameras");
                return null;
            }

            for (int i = 0; i < cameras.Count; i++)
            {
                if (cameras[i].Name.ToLower() == name.ToLower())
                {
                    return cameras[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every camera whose name contains the query, ignoring case, in list order. An
        /// empty query matches all of them.
        /// </summary>
        public List<Camera> getCamerasByName(string name)
        {
            if (cameras.Count == 0)
            {
                Helper.verboseLine("getCamerasByName: Scene " + name + " has no cameras");
                return null;
            }

            List<Camera> retCameras = new List<Camera>();
            for (int i = 0; i < cameras.Count; i++)
            {
                if (cameras[i].Name.ToLower().Contains(name.ToLower()))
                {
                    retCameras.Add(cameras[i]);
                }
            }
            return retCameras;
        }

        /// <summary>
        /// Same exact-match rule as getCameraByName, so changeLight changes one light even when
        /// several share a name.
        /// </summary>
        public MyLight getLightByName(string name)
        {
            if (lights.Count == 0)
            {
                Helper.verboseLine("getLightByName: Scene " + name + " has no lights");
                return null;
            }

            for (int i = 0; i < lights.Count; i++)
            {
                if (lights[i].Name.ToLower() == name.ToLower())
                {
                    return lights[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Collects every light whose name contains the query, ignoring case, in list order. An
        /// empty query matches all lights.
        /// </summary>
        public List<MyLight> getLightsByName(string name)
        {
            if (lights.Count == 0)
            {
                Helper.verboseLine("getLightsByName: Scene " + name + " has no lights");
                return null;
            }

            List<MyLight> retLights = new List<MyLight>();
            for (int i = 0; i < lights.Count; i++)
            {
                if (lights[i].Name.ToLower().Contains(name.ToLower()))
                {
                        retLights.Add(lights[i]);
                }
            }
            return retLights;
        }

        /// <summary>
        /// Exact, case-insensitive match against material names. The first match is returned.
        /// </summary>
        public MyMaterial getMaterialByName(string name)
        {
            if (materials.Count == 0)
            {
                Helper.verboseLine("getMaterialByName: Scene " + name + " has no materials");
                return null;
            }

            for (int i = 0; i < materials.Count; i++)
            {
                if (materials[i].Name.ToLower() == name.ToLower())
                {
                    return materials[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Maps list positions 0, 1, 2 and so on to mesh names in list order. Duplicate names are
        /// allowed because the key is the position. The keys no longer line up once the list
        /// changes.
        /// </summary>
        public Dictionary<int, String> getMeshEnum()
        {
            Dictionary<int, String> d = new Dictionary<int, string>();
            int id = 0;
            Helper.verboseLine("enum mesh for " + name);
            foreach (MyMesh mesh in meshes)
            {
                d.Add(id++, mesh.Name);
            }
            return d;
        }

        /// <summary>
        /// Same position-to-name map, built over the lights list.
        /// </summary>
        public Dictionary<int, String> getLightEnum()
        {
            Dictionary<int, String> d = new Dictionary<int, string>();
            int id = 0;
            foreach (MyLight light in lights)
            {
                d.Add(id++, light.Name);
            }
            return d;
        }

        /// <summary>
        /// Same position-to-name map, built over the cameras list.
        /// </summary>
        public Dictionary<int, String> getCameraEnum()
        {
            Dictionary<int, String> d = new Dictionary<int, string>();
            int id = 0;
            foreach (Camera camera in cameras)
            {
                d.Add(id++, camera.Name);
            }
            return d;
        }

        /// <summary>
        /// Shared by render and renderParticleSystem. It sets fixed Direct3D render states, picks
        /// or builds the camera, records its position and commits it to the device with the value
        /// at index 12 and Helper.AspectRatio.
        /// </summary>
        private void setupRender(List<Parameter> parameters, double time, float deltaTime)
        {
            // Clockwise culling drops triangles wound clockwise on screen. Depth testing and depth
            // writing are both on, so for opaque meshes the draw order does not decide what is
            // visible.
            device.RenderState.AntiAliasedLineEnable = true;
            device.RenderState.ShadeMode = ShadeMode.Gouraud;
            device.RenderState.SpecularEnable = true;
            device.RenderState.CullMode = Cull.Clockwise;
            device.RenderState.ZBufferWriteEnable = true;
            device.RenderState.ZBufferEnable = true;
            // Index 1 names the scene camera. When no camera matches, an ad-hoc one is built from
            // indices 4 to 11. It is not added to the cameras list, so it is rebuilt on every
            // call.
            Camera camera = getCameraByName(parameters[1].ValString);
            if (camera == null)
            {
                // Indices 4 to 6 and 7 to 9 form the two vectors, then index 11 and index 10 fill
                // the next two arguments in that order, all sampled at the current time.
                camera = new Camera("", new Vector3(parameters[4].getFloatValue((float)time, deltaTime), parameters[5].getFloatValue((float)time, deltaTime), parameters[6].getFloatValue((float)time, deltaTime)),
                                                        new Vector3(parameters[7].getFloatValue((float)time, deltaTime), parameters[8].getFloatValue((float)time, deltaTime), parameters[9].getFloatValue((float)time, deltaTime)),
                                                        parameters[11].getFloatValue((float)time, deltaTime),
                                                        parameters[10].getFloatValue((float)time, deltaTime),
                                                        this);

                camera.Device = device;
            }
            else
            {
                // For a named camera, only indices 10 and 11 are applied, and only when bound. The
                // vectors at 4 to 9 are ignored, and the camera keeps its own position and target.
                if (!parameters[10].Unbound) { camera.FOV = parameters[10].getFloatValue((float)time, deltaTime); }
                if (!parameters[11].Unbound) { camera.Rot = parameters[11].getFloatValue((float)time, deltaTime); }
            }
            // Copied component by component into the field, so CurrentViewPos reports where this
            // render looked from.
            currentViewPos.X = camera.Position.X;
            currentViewPos.Y = camera.Position.Y;
            currentViewPos.Z = camera.Position.Z;
            camera.commitToDX(parameters[12].getFloatValue((float)time, deltaTime), Helper.AspectRatio); // aspect ratio
        }

        /// <summary>
        /// Draws every mesh in list order with the technique from index 2, or an empty technique
        /// name when that index is unbound.
        /// </summary>
        private void render(List<Parameter> parameters, double time, float deltaTime)
        {
            setupRender(parameters, time, deltaTime);
            string technique = "";
            if (!parameters[2].Unbound)
            {
                technique = parameters[2].ValString;
            }
            string previousMaterialName = "";
            for (int i = 0; i < meshes.Count; i++)
            {
                // The last argument is true only when this mesh's material name differs from the
                // previous mesh's. Example: materials A, A, B give true, false, true. The first
                // mesh compares against "" and so gets true unless its material name is empty. The
                // third argument is false here and true in renderParticleSystem.
                meshes[i].render((float)time, technique, false, meshes[i].Material.Name.CompareTo(previousMaterialName) != 0);
                previousMaterialName = meshes[i].Material.Name;
            }
        }

        /// <summary>
        /// Draws one mesh 200 times at positions taken from Helper's random generator. Indices 15
        /// to 26 set drift direction, wrap length, offset and box size for each axis. They are read
        /// with ValFloat rather than getFloatValue(time, deltaTime), and the defaults apply when
        /// unbound.
        /// </summary>
        private void renderParticleSystem(List<Parameter> parameters, double time, float deltaTime)
        {
            setupRender(parameters, time, deltaTime);

            string technique = "";
            if (!parameters[2].Unbound)
            {
                technique = parameters[2].ValString;
            }
            float dirX = 0;
            float dirY = 0;
            float dirZ = 0;
            float wrapX = 1000;
            float wrapY = 1000;
            float wrapZ = 1000;
            float offsetX = 0;
            float offsetY = 0;
            float offsetZ = 0;
            float boxDimX = 1000;
            float boxDimY = 1000;
            float boxDimZ = 1000;
            // Spread of drift speed: each instance's drift is time scaled by a factor between 0.8
            // and 1.2, assuming getRandomFloat returns values from 0 to 1.
            float oscAmp = 0.4f;

            if (!parameters[15].Unbound) { dirX = parameters[15].ValFloat; }
            if (!parameters[16].Unbound) { dirY = parameters[16].ValFloat; }
            if (!parameters[17].Unbound) { dirZ = parameters[17].ValFloat; }
            if (!parameters[18].Unbound) { wrapX = parameters[18].ValFloat; }
            if (!parameters[19].Unbound) { wrapY = parameters[19].ValFloat; }
            if (!parameters[20].Unbound) { wrapZ = parameters[20].ValFloat; }
            if (!parameters[21].Unbound) { offsetX = parameters[21].ValFloat; }
            if (!parameters[22].Unbound) { offsetY = parameters[22].ValFloat; }
            if (!parameters[23].Unbound) { offsetZ = parameters[23].ValFloat; }
            if (!parameters[24].Unbound) { boxDimX = parameters[24].ValFloat; }
            if (!parameters[25].Unbound) { boxDimY = parameters[25].ValFloat; }
            if (!parameters[26].Unbound) { boxDimZ = parameters[26].ValFloat; }

            // Only the first matching mesh is drawn, though the query at index 13 may match more.
            List<MyMesh> meshesToRender = getMeshesByName(parameters[13].ValString);
            if (meshesToRender.Count == 0)
            {
                Helper.verboseLine("Mesh " + parameters[13].ValString + " not found in scene " + name);
                return;
            }

            float moveOffset;
            // Reseeding with the same value each frame replays the same random sequence. Each of
            // the 200 instances therefore keeps its base position and speed factor from frame to
            // frame, and only the time term moves it.
            Helper.setRandomSeed((int)parameters[14].ValFloat);

            bool firstCall = true;
            // Each pass consumes four random numbers: speed, then X, Y and Z. Changing that order
            // or count changes the whole pattern for a given seed.
            for (int i = 0; i < 200; i++)
            {
                moveOffset = (float)time * (1 + (Helper.getRandomFloat() - 0.5f) * oscAmp);
                // * and % share precedence and associate left, so the drift is (dir * moveOffset)
                // % wrap. Example: dirX 10, moveOffset 150 and wrapX 1000 give 1500 % 1000 = 500.
                // The float remainder keeps the sign of the dividend, so a negative direction
                // gives drift between -wrap and 0.
                meshesToRender[0].Position = new Vector3(
                    Helper.getRandomFloat() * boxDimX + offsetX + dirX * moveOffset % wrapX,
                    Helper.getRandomFloat() * boxDimY + offsetY + dirY * moveOffset % wrapY,
                    Helper.getRandomFloat() * boxDimZ + offsetZ + dirZ * moveOffset % wrapZ);
                // The last argument is true only for the first instance. The mesh's Position is
                // overwritten on each pass and keeps the last instance's value afterwards.
                meshesToRender[0].render((float)time, technique, true, firstCall);
                firstCall = false;
            }
        }


        #region object modification functions
        /// <summary>
        /// Applies every bound vertex parameter to each mesh that the query at index 1 matches.
        /// Unbound parameters leave the current value. The local list hides the meshes field.
        /// </summary>
        private void changeMesh(List<Parameter> parameters, double time, float deltaTime)
        {
            if (parameters[1].Unbound) return;  
            List<MyMesh> meshes = getMeshesByName(parameters[1].ValString);

            if (meshes.Count == 0)
            {
                Helper.verboseLine("Mesh " + parameters[1].ValString + " not found in scene " + name);
                return;
            }

            foreach (MyMesh mesh in meshes)
            {
                // The effect name is set even on meshes without a material. The material settings
                // below are not.
                if (!parameters[(int)Parameter.VertexParam.EFFECT].Unbound) { mesh.EffectName = parameters[(int)Parameter.VertexParam.EFFECT].ValString; }
                if (mesh.Material != null)
                {
                    if (!parameters[(int)Parameter.VertexParam.AMBIENT_COLOR].Unbound) { mesh.Material.Ambient = parameters[(int)Parameter.VertexParam.AMBIENT_COLOR].Color; }
                    if (!parameters[(int)Parameter.VertexParam.SPECULAR_COLOR].Unbound) { mesh.Material.Specular = parameters[(int)Parameter.VertexParam.SPECULAR_COLOR].Color; }
                    if (!parameters[(int)Parameter.VertexParam.GLOSSINESS].Unbound) { mesh.Material.Glossiness = parameters[(int)Parameter.VertexParam.GLOSSINESS].getFloatValue((float)time, deltaTime); }
                    if (!parameters[(int)Parameter.VertexParam.SHININESS].Unbound) { mesh.Material.Shininess = parameters[(int)Parameter.VertexParam.SHININESS].getFloatValue((float)time, deltaTime); }
                    if (!parameters[(int)Parameter.VertexParam.OPACITY].Unbound) { mesh.Material.Opacity = parameters[(int)Parameter.VertexParam.OPACITY].getFloatValue((float)time, deltaTime); }
                    // Opacity is applied before the diffuse color, so a bound opacity in the same
                    // call feeds the diffuse alpha. Example: opacity 0.5 gives (int)(127.5) = 127.
                    // The alpha of the given diffuse color is dropped.
                    if (!parameters[(int)Parameter.VertexParam.DIFFUSE_COLOR].Unbound) { mesh.Material.Diffuse = System.Drawing.Color.FromArgb((int)(mesh.Material.Opacity * 255), parameters[(int)Parameter.VertexParam.DIFFUSE_COLOR].Color.R, parameters[(int)Parameter.VertexParam.DIFFUSE_COLOR].Color.G, parameters[(int)Parameter.VertexParam.DIFFUSE_COLOR].Color.B); }
                    // Two-sided only when the value is exactly 1. Any other bound value turns it
                    // off.
                    if (!parameters[(int)Parameter.VertexParam.TWO_SIDED].Unbound) { mesh.Material.TwoSided = parameters[(int)Parameter.VertexParam.TWO_SIDED].ValFloat == 1; }
                    // Each map is looked up by name in Helper.textureManager and stored as
                    // returned.
                    if (!parameters[(int)Parameter.VertexParam.BUMP_MAP].Unbound) { mesh.Material.BumpMap = Helper.textureManager.getTextureByName(parameters[(int)Parameter.VertexParam.BUMP_MAP].ValString); }
                    if (!parameters[(int)Parameter.VertexParam.REFLECTION_MAP].Unbound) { mesh.Material.ReflectionMap = Helper.textureManager.getTextureByName(parameters[(int)Parameter.VertexParam.REFLECTION_MAP].ValString); }
                    if (!parameters[(int)Parameter.VertexParam.TEXTURE0].Unbound) { mesh.Material.Texture0 = Helper.textureManager.getTextureByName(parameters[(int)Parameter.VertexParam.TEXTURE0].ValString); }
                    if (!parameters[(int)Parameter.VertexParam.TEXTURE1].Unbound) { mesh.Material.Texture1 = Helper.textureManager.getTextureByName(parameters[(int)Parameter.VertexParam.TEXTURE1].ValString); }
                    if (!parameters[(int)Parameter.VertexParam.TEXTURE2].Unbound) { mesh.Material.Texture2 = Helper.textureManager.getTextureByName(parameters[(int)Parameter.VertexParam.TEXTURE2].ValString); }
                    if (!parameters[(int)Parameter.VertexParam.TEXTURE3].Unbound) { mesh.Material.Texture3 = Helper.textureManager.getTextureByName(parameters[(int)Parameter.VertexParam.TEXTURE3].ValString); }
                    if (!parameters[(int)Parameter.VertexParam.TEXTURE4].Unbound) { mesh.Material.Texture4 = Helper.textureManager.getTextureByName(parameters[(int)Parameter.VertexParam.TEXTURE4].ValString); }
                    if (!parameters[(int)Parameter.VertexParam.TEXTURE5].Unbound) { mesh.Material.Texture5 = Helper.textureManager.getTextureByName(parameters[(int)Parameter.VertexParam.TEXTURE5].ValString); }
                    if (!parameters[(int)Parameter.VertexParam.TEXTURE6].Unbound) { mesh.Material.Texture6 = Helper.textureManager.getTextureByName(parameters[(int)Parameter.VertexParam.TEXTURE6].ValString); }
                    if (!parameters[(int)Parameter.VertexParam.TEXTURE7].Unbound) { mesh.Material.Texture7 = Helper.textureManager.getTextureByName(parameters[(int)Parameter.VertexParam.TEXTURE7].ValString); }
                }
                else
                {
                    Helper.verboseLine("changeMesh: Mesh " + mesh.Name + " has no material set");
                }

                // move meshes if we need to
                if (!parameters[(int)Parameter.VertexParam.POSITION_X].Unbound && !parameters[(int)Parameter.VertexParam.POSITION_Y].Unbound && !parameters[(int)Parameter.VertexParam.POSITION_Z].Unbound)
                {
                    // Position changes only when all three coordinates are bound. A partial set
                    // leaves the mesh where it is.
                    mesh.Position = new Vector3(parameters[(int)Parameter.VertexParam.POSITION_X].getFloatValue((float)time, deltaTime), parameters[(int)Parameter.VertexParam.POSITION_Y].getFloatValue((float)time, deltaTime), parameters[(int)Parameter.VertexParam.POSITION_Z].getFloatValue((float)time, deltaTime));
                }
            }
        }



        /// <summary>
        /// Replaces each matched mesh's OverloadedParameters with the bound parameters from index 2
        /// on. Clearing first means a parameter left unbound in this call drops an overload set by
        /// an earlier call.
        /// </summary>
        private void changeMeshParams(List<Parameter> parameters, double time, float deltaTime)
        {
            if (parameters[1].Unbound) return;
            List<MyMesh> meshes = getMeshesByName(parameters[1].ValString);

            if (meshes.Count == 0)
            {
                Helper.verboseLine("Mesh " + parameters[1].ValString + " not found in scene " + name);
                return;
            }

            foreach (MyMesh mesh in meshes)
            {
                mesh.OverloadedParameters.Clear();
                for (int i = 2; i < parameters.Count; i++)
                {
                    if (!parameters[i].Unbound)
                    {
                        mesh.OverloadedParameters.Add(parameters[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Sets absolute positions on all matched meshes, but only when indices 2 to 4 are all
        /// bound. Otherwise nothing moves.
        /// </summary>
        private void moveMesh(List<Parameter> parameters, double time, float deltaTime)
        {
            if (parameters[1].Unbound) return;
            List<MyMesh> meshes = getMeshesByName(parameters[1].ValString);

            if (meshes.Count == 0)
            {
                Helper.verboseLine("Mesh " + parameters[1].ValString + " not found in scene " + name);
                return;
            }

            foreach (MyMesh mesh in meshes)
            {
                // move meshes if we need to
                if (!parameters[2].Unbound && !parameters[3].Unbound && !parameters[4].Unbound)
                {
                    mesh.Position = new Vector3(parameters[2].getFloatValue((float)time, deltaTime), parameters[3].getFloatValue((float)time, deltaTime), parameters[4].getFloatValue((float)time, deltaTime));
                }
            }
        }

        /// <summary>
        /// Treats indices 2 to 4 as a velocity per unit of time and adds it multiplied by
        /// deltaTime. Example: velocity (2, 0, 0) with deltaTime 0.02 moves each mesh 0.04 along X
        /// per call, so the result depends on how often the command runs.
        /// </summary>
        private void moveMeshIncremental(List<Parameter> parameters, double time, float deltaTime)
        {
            if (parameters[1].Unbound) return;
            List<MyMesh> meshes = getMeshesByName(parameters[1].ValString);
            

            if (meshes.Count == 0)
            {
                Helper.verboseLine("Mesh " + parameters[1].ValString + " not found in scene " + name);
                return;
            }

            foreach (MyMesh mesh in meshes)
            {
                // move meshes if we need to
                if (!parameters[2].Unbound && !parameters[3].Unbound && !parameters[4].Unbound)
                {
                    mesh.Position += new Vector3(parameters[2].getFloatValue((float)time, deltaTime), parameters[3].getFloatValue((float)time, deltaTime), parameters[4].getFloatValue((float)time, deltaTime)) * deltaTime;
                }
            }
        }

        /// <summary>
        /// Replaces the scale vector outright when indices 2 to 4 are all bound. The new values are
        /// not multiplied with the old scale.
        /// </summary>
        private void scaleMesh(List<Parameter> parameters, double time, float deltaTime)
        {
            if (parameters[1].Unbound) return;
            List<MyMesh> meshes = getMeshesByName(parameters[1].ValString);

            if (meshes.Count == 0)
            {
                Helper.verboseLine("Mesh " + parameters[1].ValString + " not found in scene " + name);
                return;
            }

            foreach (MyMesh mesh in meshes)
            {
                // scale meshes if we need to
                if (!parameters[2].Unbound && !parameters[3].Unbound && !parameters[4].Unbound)
                {
                    mesh.Scale = new Vector3(parameters[2].getFloatValue((float)time, deltaTime), parameters[3].getFloatValue((float)time, deltaTime), parameters[4].getFloatValue((float)time, deltaTime));
                }
            }
        }

        /// <summary>
        /// The axis (indices 2 to 4, all required) and the angle (index 5) are set independently,
        /// so the angle can change while the axis stays.
        /// </summary>
        private void rotateMesh(List<Parameter> parameters, double time, float deltaTime)
        {
            if (parameters[1].Unbound) return;
            List<MyMesh> meshes = getMeshesByName(parameters[1].ValString);

            if (meshes.Count == 0)
            {
                Helper.verboseLine("Mesh " + parameters[1].ValString + " not found in scene " + name);
                return;
            }

            foreach (MyMesh mesh in meshes)
            {
                // rotate meshes if we need to
                if (!parameters[2].Unbound && !parameters[3].Unbound && !parameters[4].Unbound)
                {
                    mesh.RotationAxis = new Vector3(parameters[2].getFloatValue((float)time, deltaTime), parameters[3].getFloatValue((float)time, deltaTime), parameters[4].getFloatValue((float)time, deltaTime));
                }
                if (!parameters[5].Unbound)
                {
                    mesh.RotationAngle = parameters[5].getFloatValue((float)time, deltaTime);
                }
            }
        }

        /// <summary>
        /// Sets BoundAnimTime on every mesh, light and camera that the name at index 1 matches. The
        /// value comes from index 2, sampled at the current time, and both indices must be bound.
        /// </summary>
        private void bindAnimTime(List<Parameter> parameters, double time, float deltaTime)
        {
            if (parameters[1].Unbound || parameters[2].Unbound) return;

            float boundTime = parameters[2].getFloatValue((float)time, deltaTime);

            // The same query is applied to meshes, lights and cameras. The light and camera lists
            // come back null when that kind of object is empty, which the null checks below handle. Lights and
            // cameras match by plain substring, so the '+', '-' and '#' syntax applies to meshes
            // only.
            List<MyMesh> meshes = getMeshesByName(parameters[1].ValString);
            List<MyLight> lights = getLightsByName(parameters[1].ValString);
            List<Camera> cameras = getCamerasByName(parameters[1].ValString);

            // getMeshesByName returns a list on every path, so this check always passes. An empty
            // list simply changes nothing.
            if (meshes != null)
            {
                foreach (MyMesh mesh in meshes)
                {
                    mesh.BoundAnimTime = boundTime;
                }
            }
            if (lights != null)
            {
                foreach (MyLight light in lights)
                {
                    light.BoundAnimTime = boundTime;
                }
            }
            if (cameras != null)
            {
                foreach (Camera camera in cameras)
                {
                    camera.BoundAnimTime = boundTime;
                }
            }
        }

        /// <summary>
        /// Changes one light, found by exact name. Bound values overwrite the light's settings and
        /// unbound ones leave them as they are.
        /// </summary>
        private void changeLight(List<Parameter> parameters, double time, float deltaTime)
        {
            if (parameters[1].Unbound) return;
            MyLight light = getLightByName(parameters[1].ValString);

            if (light == null)
            {
                Helper.verboseLine("Light " + parameters[1].ValString + " not found in scene " + name);
                return;
            }

            // change light properties if needed
            if (!parameters[2].Unbound) { light.Color = parameters[2].Color; }
            if (!parameters[3].Unbound) { light.Multiplier = parameters[3].getFloatValue((float)time, deltaTime); }
            if (!parameters[4].Unbound) { light.Falloff = parameters[4].getFloatValue((float)time, deltaTime); } 
            if (!parameters[5].Unbound) { light.Range = parameters[5].getFloatValue((float)time, deltaTime); }
            // Spotlight mode turns on only for exactly 1, and any other bound value turns it off.
            // The inner and outer values below are set whether or not the light is a spotlight.
            if (!parameters[6].Unbound) { light.IsSpotlight = (parameters[6].ValFloat == 1); }
            if (!parameters[7].Unbound) { light.Inner = parameters[7].getFloatValue((float)time, deltaTime); }
            if (!parameters[8].Unbound) { light.Outer = parameters[8].getFloatValue((float)time, deltaTime); }
            // Position and target each need all three of their coordinates bound. They are checked
            // separately.
            if (!parameters[9].Unbound && !parameters[10].Unbound && !parameters[11].Unbound)
            {
                light.Position = new Vector3(parameters[9].getFloatValue((float)time, deltaTime), parameters[10].getFloatValue((float)time, deltaTime), parameters[11].getFloatValue((float)time, deltaTime));
            }
            if (!parameters[12].Unbound && !parameters[13].Unbound && !parameters[14].Unbound)
            {
                light.Target = new Vector3(parameters[12].getFloatValue((float)time, deltaTime), parameters[13].getFloatValue((float)time, deltaTime), parameters[14].getFloatValue((float)time, deltaTime));
            }
        }

        /// <summary>
        /// Changes one camera, found by exact name. setupRender uses the same camera object when
        /// its name is given there, so changes made here carry into later renders.
        /// </summary>
        private void changeCamera(List<Parameter> parameters, double time, float deltaTime)
        {
            if (parameters[1].Unbound) return;
            Camera camera = getCameraByName(parameters[1].ValString);

            if (camera == null)
            {
                Helper.verboseLine("Camera " + parameters[1].ValString + " not found in scene " + name);
                return;
            }

            // change camera properties if needed
            if (!parameters[2].Unbound) { camera.FOV = parameters[2].getFloatValue((float)time, deltaTime); }
            if (!parameters[3].Unbound) { camera.Rot = parameters[3].getFloatValue((float)time, deltaTime); }
            if (!parameters[4].Unbound) { camera.Near = parameters[4].getFloatValue((float)time, deltaTime); }
            if (!parameters[5].Unbound) { camera.Far = parameters[5].getFloatValue((float)time, deltaTime); }
            if (!parameters[6].Unbound && !parameters[7].Unbound && !parameters[8].Unbound)
            {
                camera.Position = new Vector3(parameters[6].getFloatValue((float)time, deltaTime), parameters[7].getFloatValue((float)time, deltaTime), parameters[8].getFloatValue((float)time, deltaTime));
            }
            if (!parameters[9].Unbound && !parameters[10].Unbound && !parameters[11].Unbound)
            {
                camera.Target = new Vector3(parameters[9].getFloatValue((float)time, deltaTime), parameters[10].getFloatValue((float)time, deltaTime), parameters[11].getFloatValue((float)time, deltaTime));
            }
        }
        #endregion

        #region katamari
        /// <summary>
        /// Attaches to one parent mesh every mesh from the query at index 2 whose position lies
        /// strictly within the radius of the parent's position. The parent query must match exactly
        /// one mesh. Meshes that already have a parent, and the parent itself, are skipped, so no
        /// mesh is glued twice.
        /// </summary>
        private void katamariGlueObjects(List<Parameter> parameters, double time, float deltaTime)
        {
            if (parameters[1].Unbound || parameters[2].Unbound) return;  
            List<MyMesh> meshesParent = getMeshesByName(parameters[1].ValString);

            if (meshesParent.Count == 0)
            {
                Helper.verboseLine("Mesh " + parameters[1].ValString + " not found in scene " + name);
                return;
            }
            // A parent query that matches several meshes is refused rather than resolved to one,
            // and the handler returns before touching any child.
            if (meshesParent.Count > 1)
            {
                Helper.verboseLine("Only one mesh is allowed as parent");
                return;
            }

            MyMesh parent = meshesParent[0];

            List<MyMesh> meshesChild = getMeshesByName(parameters[2].ValString);
            if (meshesChild.Count == 0)
            {
                Helper.verboseLine("Mesh " + parameters[2].ValString + " not found in scene " + name);
                return;
            }

            // The radius defaults to 1.1 when index 3 is unbound. Example: with the parent at the
            // origin, a child at (1, 0, 0) is at distance 1 < 1.1 and is glued, while a child at
            // (0, 1.5, 0) is not.
            float radius = 1.1f;
            if (!parameters[3].Unbound)
            {
                radius = parameters[3].getFloatValue((float)time, deltaTime);
            }

            // invert the parent transformation so the glued children keep their placement
            Matrix parentInverse = parent.getParentTransformation((float)time);
            // Matrix is a value type, so Invert changes only this local copy. The single inverse,
            // taken at the current time before the loop, is stored on every glued child.
            parentInverse.Invert();
            foreach (MyMesh m in meshesChild)
            {
                if (m != parent && m.Parent == null)
                {
                    if ((m.Position - parent.Position).Length() < radius)
                    {
                        // These three steps belong together: setting Parent, storing the inverse
                        // and adding the child entry. katamariUnglue undoes each of them.
                        m.Parent = parent;
                        m.LocalKatamariInv = parentInverse;
                        parent.addChild(m);
                    }
                }
            }
        }

        /// <summary>
        /// Detaches from the single parent only those queried meshes whose Parent is that mesh,
        /// leaving the rest of the query alone. The stored inverse is reset to identity.
        /// </summary>
        public void katamariUnglue(List<Parameter> parameters, double time, float deltaTime)
        {
            if (parameters[1].Unbound || parameters[2].Unbound) return;
            List<MyMesh> meshesParent = getMeshesByName(parameters[1].ValString);
            

            if (meshesParent.Count == 0)
            {
                Helper.verboseLine("Mesh " + parameters[1].ValString + " not found in scene " + name);
                return;
            }
            if (meshesParent.Count > 1)
            {
                Helper.verboseLine("Only one mesh is allowed as parent");
                return;
            }
     
            MyMesh parent = meshesParent[0];

            List<MyMesh> meshesChild = getMeshesByName(parameters[2].ValString);
            if (meshesChild.Count == 0)
            {
                Helper.verboseLine("Mesh " + parameters[2].ValString + " not found in scene " + name);
                return;
            }

            foreach (MyMesh m in meshesChild)
            {
                if (m.Parent == parent)
                {
                    m.Parent = null;
                    m.LocalKatamariInv = Matrix.Identity;
                    parent.removeChild(m);
                }
            }
        }

        /// <summary>
        /// Calls roll on every matched mesh with the value at index 2, sampled at the current time.
        /// </summary>
        public void rollObject(List<Parameter> parameters, double time, float deltaTime)
        {
            if (parameters[1].Unbound) return;
            List<MyMesh> meshes = getMeshesByName(parameters[1].ValString);


            if (meshes.Count == 0)
            {
                Helper.verboseLine("Mesh " + parameters[1].ValString + " not found in scene " + name);
                return;
            }

            float factor = parameters[2].getFloatValue((float)time, deltaTime);

            foreach (MyMesh m in meshes)
            {
                m.roll(factor);
            }
        }
        #endregion
        /// <summary>
        /// Hands reloading to the loader that this scene created in its constructor.
        /// </summary>
        public void reload()
        {
            loader3DS.reload();
        }

        /// <summary>
        /// Adds a file name only once. List.Contains is a linear, case-sensitive search.
        /// </summary>
        private void addUsedFile(List<String> usedFiles, String fileName)
        {
            if (!usedFiles.Contains(fileName))
            {
                usedFiles.Add(fileName);
            }
        }


        /// <summary>
        /// Appends to a list owned by the caller the names of every texture the materials in this
        /// scene reference. The order is Texture0 to Texture7, then the reflection and bump maps.
        /// Null slots and names already present are skipped.
        /// </summary>
        public void addUsedFiles(List<String> usedFiles)
        {
            foreach (MyMaterial material in materials)
            {
                if (material.Texture0 != null) { addUsedFile(usedFiles, material.Texture0.Name); }
                if (material.Texture1 != null) { addUsedFile(usedFiles, material.Texture1.Name); }
                if (material.Texture2 != null) { addUsedFile(usedFiles, material.Texture2.Name); }
                if (material.Texture3 != null) { addUsedFile(usedFiles, material.Texture3.Name); }
                if (material.Texture4 != null) { addUsedFile(usedFiles, material.Texture4.Name); }
                if (material.Texture5 != null) { addUsedFile(usedFiles, material.Texture5.Name); }
                if (material.Texture6 != null) { addUsedFile(usedFiles, material.Texture6.Name); }
                if (material.Texture7 != null) { addUsedFile(usedFiles, material.Texture7.Name); }
                if (material.ReflectionMap != null) { addUsedFile(usedFiles, material.ReflectionMap.Name); }
                if (material.BumpMap != null) { addUsedFile(usedFiles, material.BumpMap.Name); }
            }
        }

        /// <summary>
        /// Asks each mesh to commit itself to DirectX again. Lights, cameras and materials are not
        /// touched here.
        /// </summary>
        public void resetDevice()
        {
            foreach (MyMesh mesh in meshes)
            {
                mesh.commitToDX();
            }
        }

        /// <summary>
        /// Resets custom animation on all meshes, then all lights, then all cameras.
        /// </summary>
        public void resetCustomAnimation()
        {
            foreach (MyMesh mesh in meshes)
            {
                mesh.resetCustomAnimation();
            }
            foreach (MyLight light in lights)
            {
                light.resetCustomAnimation();
            }
            foreach (Camera camera in cameras)
            {
                camera.resetCustomAnimation();
            }
        }
    }
}
