/*
 * Covers the Scene3D functions against one small 3DS file built in code: three meshes with one
 * parent link, two materials, a spot light, a camera, and keyframes for position, rotation and
 * field of view. Load writes that file and puts a load3DS function first in a 0..1 s part, ahead
 * of the functions under test. It then loads the timeline's scenes and returns the scene
 * registered under the file's name. Each test renders at chosen times and checks meshes, lights,
 * cameras, transforms or what the device received. F fills slot 0 with the file name so a function
 * acts on that scene, and reads its remaining arguments as slot and value pairs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DemoEditor._3DS;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Xunit;

namespace DemoEditor.Tests
{
    public class Scene3DTests
    {
        /// <summary>
        /// The file every test writes and loads; the same string names the loaded scene and fills
        /// slot 0 of each function.
        /// </summary>
        const string SceneFile = "scene.3ds";

        // Materials Red and Blue; meshes Body (Red), Arm (Blue, Body's child), Ball (Blue), each a
        // triangle of unit vertices; a spot light; a camera. Keys over frames 0..100: Body moves
        // x 0..10, Arm sits at height 2 and turns 90 degrees about the up axis, the camera's fov
        // goes 60..90. The file is Z-up: its y and z come out swapped.
        static void Write3DS()
        {
            // Each Begin opens a chunk that a later End closes, so the End calls mirror the
            // Begins; Chunk writes a complete leaf chunk with its fields.
            Writer3DS f = new Writer3DS();
            f.Begin(ChunkID.M3DMagic).Begin(ChunkID.ModelerData);
            // Red's ambient is given as bytes, its diffuse as floats, glossiness as an integer
            // percentage of 50 and transparency as a float of 0.25; the load test expects
            // glossiness 0.5 and opacity 0.75.
            f.Begin(ChunkID.Material).Chunk(ChunkID.MaterialName, "Red")
                .Begin(ChunkID.MaterialAmbient).Chunk(ChunkID.ByteRGB, (byte)10, (byte)20, (byte)30).End()
                .Begin(ChunkID.MaterialDiffuse).Chunk(ChunkID.FloatRGB, 1f, 0f, 0f).End()
                .Begin(ChunkID.MaterialGlossiness).Chunk(ChunkID.IntPercentage, (short)50).End()
                .Begin(ChunkID.MaterialTransparency).Chunk(ChunkID.FloatPercentage, 0.25f).End().End();
            // Blue has only a name.
            f.Begin(ChunkID.Material).Chunk(ChunkID.MaterialName, "Blue").End();
            foreach (string[] m in new[] { new[] { "Body", "Red" }, new[] { "Arm", "Blue" }, new[] { "Ball", "Blue" } })
            {
                // Put writes the object's name ahead of its mesh chunk; every mesh has the
                // vertices (1,0,0), (0,1,0) and (0,0,1), one face over vertices 0, 1 and 2, and
                // its material assigned to face 0.
                f.Begin(ChunkID.NamedObject).Put(m[0]).Begin(ChunkID.ObjectTriMesh)
                    .Chunk(ChunkID.TriMeshVertices, (ushort)3, 1f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 1f)
                    .Chunk(ChunkID.TriMeshFaces, (ushort)1, (short)0, (short)1, (short)2, (short)0)
                    .Chunk(ChunkID.TriMeshMaterial, m[1], (ushort)1, (short)0).End().End();
            }
            // The light sits at 1,2,3 in file axes, which the load test reads back as 1,3,2 after
            // the y/z swap.
            f.Begin(ChunkID.NamedObject).Put("Lamp").Begin(ChunkID.ObjectLight).Put(1f, 2f, 3f)
                .Chunk(ChunkID.ByteRGB, (byte)255, (byte)128, (byte)0).Chunk(ChunkID.LightMultiplier, 2f)
                .Chunk(ChunkID.SpotLight, 0f, 0f, 0f, 30f, 50f).End().End();
            // The camera sits at 0,−10,0 in the file and is read back as 0,0,−10; 60 is the field
            // of view the load test expects.
            f.Begin(ChunkID.NamedObject).Put("Cam").Begin(ChunkID.ObjectCamera).Put(0f, -10f, 0f, 0f, 0f, 0f, 0f, 60f)
                .Chunk(ChunkID.CameraRange, 1f, 500f).End().End();
            // Closes the modeler section; animation times 0..1 in the tests correspond to frames
            // 0..100, e.g. time 0.5 puts Body at x 5.
            f.End().Begin(ChunkID.KeyframerData).Chunk(ChunkID.FrameInformation, 0, 100);
            // The last NodeHeader field links to the parent: −1 for none, while Arm's 0 points at
            // Body, the first node.
            f.Begin(ChunkID.ObjectNodeTag).Chunk(ChunkID.NodeHeader, "Body", (short)0, (short)0, (short)-1)
                .Track(ChunkID.PositionTrack, 2).Key(0, 0f, 0f, 0f).Key(100, 10f, 0f, 0f).End().End();
            f.Begin(ChunkID.ObjectNodeTag).Chunk(ChunkID.NodeHeader, "Arm", (short)0, (short)0, (short)0)
                .Track(ChunkID.PositionTrack, 1).Key(0, 0f, 0f, 2f).End()
                .Track(ChunkID.RotationTrack, 2).Key(0, 0f, 0f, 0f, 1f).Key(100, (float)(Math.PI / 2), 0f, 0f, 1f).End().End();
            f.Begin(ChunkID.CameraNodeTag).Chunk(ChunkID.NodeHeader, "Cam", (short)0, (short)0, (short)-1)
                .Track(ChunkID.FOVTrack, 2).Key(0, 60f).Key(100, 90f).End().End();
            // The final End calls close the keyframer section and the outer chunk before the file
            // is saved.
            f.End().End().Save(SceneFile);
        }

        // the file loaded by a part (0..1 s) that also holds the given functions
        internal static Scene3D Load(params Function[] fns)
        {
            // The file is rewritten and the timeline replaced on every call, so no test sees
            // another test's changes.
            Write3DS();
            TrackBar tb = Rig.Fresh();
            // load3DS goes first in the part, ahead of the functions under test.
            List<Function> all = new List<Function> { Rig.Set(Rig.Fn("Scene3D.load3DS"), 1, SceneFile) };
            all.AddRange(fns);
            Rig.AddPart(tb, "p", 0, 1, 0, all.ToArray());
            // Scenes are loaded here, before any render, so the returned scene already holds the
            // file's objects.
            tb.loadScenes();
            return (Scene3D)tb.getSceneByName(SceneFile);
        }

        // a Scene3D function on the loaded scene
        internal static Function F(string fn, params object[] slots)
        {
            return Rig.Set(Rig.Set(Rig.Fn("Scene3D." + fn), 0, SceneFile), slots);
        }

        static void Render(double time)
        {
            Rig.Timeline.render(time, 0.1f);
        }

        [Fact]
        public void Load3DSReadsTheFileIntoASceneNamedAfterIt()
        {
            // Loads the file without any extra functions.
            Scene3D s = Load();
            // a fresh empty Scene3D takes the next load
            Assert.Empty(((Scene3D)Rig.Timeline.getSceneByName("Scene3D")).Meshes);
            Assert.Equal(new[] { "Body", "Arm", "Ball" }, s.Meshes.Select(m => m.Name));
            MyMesh body = s.Meshes[0], arm = s.Meshes[1];
            // Arm's second vertex is the file's (0,1,0) with y and z swapped.
            Assert.Equal(new Vector3(0, 0, 1), ((CustomVertex.PositionNormalTextured[])arm.VertexBuffer.Data)[1].Position);
            Assert.Equal(2, s.Materials.Count);
            Assert.Equal("Blue", arm.Material.Name);
            MyMaterial red = body.Material;
            Assert.Equal(Color.FromArgb(10, 20, 30), red.Ambient);
            Assert.Equal(Color.FromArgb(255, 0, 0), red.Diffuse);
            Assert.Equal(0.5f, red.Glossiness);
            // Transparency 0.25 becomes opacity 0.75, and glossiness 50 % becomes 0.5.
            Assert.Equal(0.75f, red.Opacity);
            // Lookups by name ignore case: lamp finds Lamp, and cam finds Cam.
            MyLight lamp = s.getLightByName("lamp");
            Assert.Equal(new Vector3(1, 3, 2), lamp.Position);
            Assert.Equal(Color.FromArgb(255, 128, 0), lamp.Color);
            Assert.Equal(2f, lamp.Multiplier);
            Assert.True(lamp.IsSpotlight);
            Assert.Equal(50f, lamp.Outer);
            Camera cam = s.getCameraByName("cam");
            Assert.Equal(new Vector3(0, 0, -10), cam.Position);
            Assert.Equal(60f, cam.FOV);
            Assert.Equal(500f, cam.Far);
            // Arm hangs below Body
            Assert.Same(body, arm.Parent);
            Assert.Null(body.Parent);
            Assert.Contains(arm, (List<Node>)Rig.Private(body, "children"));
            // keys: Body halfway at 0.5; at the end Arm is turned and 2 above Body
            Assert.Equal(5f, body.getTransformation(0.5f).M41, 4);
            Matrix a = arm.getTransformation(1);
            // A quarter turn about the up axis gives M13 of −1; the translation adds Body's final
            // x of 10 to Arm's own height of 2.
            Assert.Equal(-1f, a.M13, 4);
            Assert.Equal(10f, a.M41, 4);
            Assert.Equal(2f, a.M42, 4);

            // a file with no keyframer section keeps its last object
            Writer3DS f = new Writer3DS();
            // One mesh and no keyframer chunk; this scene is added to the current timeline on
            // track 1.
            f.Begin(ChunkID.M3DMagic).Begin(ChunkID.ModelerData).Begin(ChunkID.NamedObject).Put("Solo").Begin(ChunkID.ObjectTriMesh)
                .Chunk(ChunkID.TriMeshVertices, (ushort)3, 1f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 1f)
                .Chunk(ChunkID.TriMeshFaces, (ushort)1, (short)0, (short)1, (short)2, (short)0).End().End().End().End().Save("solo.3ds");
            TrackBar tb = Rig.Timeline;
            Rig.AddPart(tb, "solo", 0, 1, 1, Rig.Set(Rig.Fn("Scene3D.load3DS"), 1, "solo.3ds"));
            tb.loadScenes();
            Assert.Equal(new[] { "Solo" }, ((Scene3D)tb.getSceneByName("solo.3ds")).Meshes.Select(m => m.Name));
        }

        [Fact]
        public void RenderDrawsEveryMeshThroughTheCamera()
        {
            // the scene's camera at animation time 0.5 (fov 75), then an unknown one: the inline camera
            Load(F("render", 1, "cam", 12, 0.5f));
            // A second part from 1 s names a camera that does not exist, so the function's own
            // slots set the view: distance 20 from slot 6's −20 and a 45° field of view from slot
            // 10.
            Rig.AddPart(Rig.Timeline, "q", 1, 1, 0, F("render", 1, "none", 6, -20f, 10, 45f));
            Device d = Rig.Device;
            int n = d.DrawCount;
            Render(0.5);
            // Three meshes, three draws.
            Assert.Equal(n + 3, d.DrawCount);
            Assert.Equal(PrimitiveType.TriangleList, d.LastPrimitiveType);
            // View M43 of 10 is the camera's distance at z −10.
            Assert.Equal(10f, d.Transform.View.M43, 4);
            // Projection M22 is 1/tan(fov/2): at animation time 0.5 the fov is 75, halfway from 60
            // to 90, which gives 1/tan 37.5°.
            Assert.Equal(1 / Math.Tan(37.5 * Math.PI / 180), d.Transform.Projection.M22, 4);
            Render(1.5);
            Assert.Equal(20f, d.Transform.View.M43, 4);
            // A 45° field of view gives 1/tan 22.5°.
            Assert.Equal(1 / Math.Tan(22.5 * Math.PI / 180), d.Transform.Projection.M22, 4);
        }

        [Fact]
        public void RenderParticleSystemDrawsTheMesh200TimesInTheBox()
        {
            // box of size 1 at 5,5,5, seed 7
            Function f = F("renderParticleSystem", 1, "cam", 13, "ball", 14, 7f, 21, 5f, 22, 5f, 23, 5f, 24, 1f, 25, 1f, 26, 1f);
            Scene3D s = Load(f);
            MyMesh ball = s.getMeshByName("ball");
            int n = Rig.Device.DrawCount;
            Render(0.5);
            // One draw per particle: 200.
            Assert.Equal(n + 200, Rig.Device.DrawCount);
            // After the render the ball's position lies inside the box, 5 to 6 on each axis.
            Vector3 p = ball.Position;
            Assert.InRange(p.X, 5f, 6f);
            Assert.InRange(p.Y, 5f, 6f);
            Assert.InRange(p.Z, 5f, 6f);
            // reseeded every frame: the same places again; another seed, others
            Render(0.5);
            Assert.Equal(p, ball.Position);
            Rig.Slot(f, 14).ValFloat = 8;
            Render(0.5);
            Assert.NotEqual(p, ball.Position);
        }

        [Fact]
        public void ChangeMeshSetsMaterialTextureAndPosition()
        {
            Scene2DTests.Png("mesh.png");
            // #blue selects by material, so Arm and Ball change while Body, which is red, keeps
            // its diffuse colour.
            Scene3D s = Load(F("changeMesh", 1, "#blue", 4, Color.FromArgb(10, 20, 30), 8, 0.5f, 9, 1f, 12, "mesh.png", 20, 1f, 21, 2f, 22, 3f));
            Render(0.5);
            foreach (MyMesh m in new[] { s.getMeshByName("arm"), s.getMeshByName("ball") })
            {
                // diffuse alpha from the new opacity
                Assert.Equal(Color.FromArgb(127, 10, 20, 30), m.Material.Diffuse);
                Assert.True(m.Material.TwoSided);
                Assert.Equal("mesh.png", m.Material.Texture0.Name);
                Assert.Equal(new Vector3(1, 2, 3), m.Position);
            }
            Assert.Equal(Color.FromArgb(255, 0, 0), s.getMeshByName("body").Material.Diffuse);
            // a scene with no meshes has nothing to change
            Function empty = Rig.Set(Rig.Fn("Scene3D.changeMesh"), 0, "Scene3D", 1, "ball", 20, 1f);
            Rig.AddPart(Rig.Timeline, "q", 1, 1, 0, empty);
            Render(1.5);
            // Nothing matched, so the function is not marked ShowHighlighted.
            Assert.False(empty.ShowHighlighted);
        }

        [Fact]
        public void ChangeMeshParamsHandsBoundEffectParametersToTheMesh()
        {
            // Two parameters with the semantics single and color, which the click picks up, and
            // defaults of 0.25 and red.
            Rig.Write("cmp.fx", "float amount : single = 0.25;\nfloat4 tint : color = {1, 0, 0, 1};\ntechnique tester { pass p0 { } }\n");
            Function cmp = F("changeMeshParams", 1, "ball");
            // changeMesh gives Ball the effect, the function under test follows, and render then
            // draws the meshes.
            Scene3D s = Load(F("changeMesh", 1, "ball", 2, "cmp.fx"), cmp, F("render", 1, "cam"));
            Render(0.5);
            // a click on the function (below its parameters) adds the effect's "single" and "color"
            // parameters, unbound; a later click keeps them with their values
            MyMesh ball = s.getMeshByName("ball");
            cmp.render(Graphics.FromImage(new Bitmap(300, 300)), 0, 0, 300, true);
            cmp.click(10, 1000, Point.Empty, System.Windows.Forms.MouseButtons.Left, System.Windows.Forms.Keys.None);
            // The new parameters take slots 2 and 3, after the mesh name in slot 1.
            Parameter[] dyn = { Rig.Slot(cmp, 2), Rig.Slot(cmp, 3) };
            Assert.Equal(new[] { "amount", "tint" }, dyn.Select(p => p.Name));
            Assert.True(dyn[0].Dynamic && dyn[0].Unbound);
            dyn[0].ValFloat = 0.75f;
            // amount is bound at 0.75; tint gets blue but stays unbound.
            dyn[0].Unbound = false;
            dyn[1].Color = Color.Blue;
            cmp.click(10, 1000, Point.Empty, System.Windows.Forms.MouseButtons.Left, System.Windows.Forms.Keys.None);
            // The second click keeps the same objects and adds nothing in slot 4.
            Assert.Same(dyn[0], Rig.Slot(cmp, 2));
            Assert.Null(Rig.Slot(cmp, 4));
            Render(0.5);
            // Only the bound parameter is handed to the mesh.
            Assert.Equal(new[] { dyn[0] }, ball.OverloadedParameters);
            // the mesh draws with it; the unbound one keeps the effect's value
            Effect e = Helper.getEffectByName("cmp.fx").Effect;
            Assert.Equal(0.75f, e.GetValueFloatArray("amount", 1)[0]);
            // The first component is 1, from the file's red, not 0 from the blue set on tint.
            Assert.Equal(1f, e.GetValueFloatArray("tint", 4)[0]);
        }

        [Fact]
        public void ChangeLightSetsTheBoundValues()
        {
            // LAMP matches Lamp regardless of case; slots 9 to 11 give the position 1,2,3, and
            // Outer keeps the file's 50.
            Scene3D s = Load(F("changeLight", 1, "LAMP", 2, Color.Green, 3, 3f, 6, 0f, 9, 1f, 10, 2f, 11, 3f));
            Render(0.5);
            MyLight l = s.Lights[0];
            Assert.Equal(Color.Green, l.Color);
            Assert.Equal(3f, l.Multiplier);
            Assert.False(l.IsSpotlight);
            Assert.Equal(new Vector3(1, 2, 3), l.Position);
            Assert.Equal(50f, l.Outer);
        }

        [Fact]
        public void ChangeCameraChangesWhatRenderUses()
        {
            // changeCamera comes before render in the same part, so render uses the changed camera
            // at animation time 1.
            Scene3D s = Load(F("changeCamera", 1, "cam", 2, 45f, 6, 1f, 7, 0f, 8, -4f, 9, 1f, 10, 0f, 11, 0f), F("render", 1, "cam", 12, 1f));
            Render(0.5);
            Assert.Equal(new Vector3(1, 0, -4), s.Cameras[0].Position);
            // The camera at z −4 gives view M43 of 4.
            Assert.Equal(4f, Rig.Device.Transform.View.M43, 4);
            // the fov key no longer applies
            Assert.Equal(1 / Math.Tan(22.5 * Math.PI / 180), Rig.Device.Transform.Projection.M22, 4);
        }

        [Fact]
        public void MoveMeshPlacesTheMeshBelowItsParent()
        {
            // Arm's position becomes 1,2,3, relative to Body.
            Scene3D s = Load(F("moveMesh", 1, "arm", 2, 1f, 3, 2f, 4, 3f));
            Render(0.5);
            MyMesh arm = s.getMeshByName("arm");
            Assert.Equal(new Vector3(1, 2, 3), arm.Position);
            // Body is at x 5 at time 0.5
            Assert.Equal(6f, arm.getTransformation(0.5f).M41, 4);
        }

        [Fact]
        public void MoveMeshIncrementalMovesByVelocityTimesFrameTime()
        {
            // A velocity of 10 along x.
            Scene3D s = Load(F("moveMeshIncremental", 1, "ball", 2, 10f, 3, 0f, 4, 0f));
            Render(0.2);
            // Each render passes a frame time of 0.1, so two renders move it 10 × 0.1 × 2 = 2.
            Render(0.3);
            Assert.Equal(2f, s.getMeshByName("ball").Position.X, 4);
        }

        [Fact]
        public void RotateMeshTurnsAboutTheAxis()
        {
            // Axis 0,0,1 and π/2 radians.
            Scene3D s = Load(F("rotateMesh", 1, "ball", 2, 0f, 3, 0f, 4, 1f, 5, (float)(Math.PI / 2)));
            Render(0.5);
            Matrix m = s.getMeshByName("ball").getTransformation(0.5f);
            // A quarter turn: M12 becomes 1 while z stays put, with M33 at 1.
            Assert.Equal(1f, m.M12, 4);
            Assert.Equal(1f, m.M33, 4);
        }

        [Fact]
        public void ScaleMeshScalesTheMeshAndItsChildren()
        {
            Scene3D s = Load(F("scaleMesh", 1, "body", 2, 2f, 3, 3f, 4, 4f));
            Render(0.5);
            // The x scale of 2 shows in M11.
            Assert.Equal(2f, s.getMeshByName("body").getTransformation(0.5f).M11, 4);
            // Arm's height 2 above Body scaled by 3
            Assert.Equal(6f, s.getMeshByName("arm").getTransformation(0.5f).M42, 4);
        }

        [Fact]
        public void BindAnimTimePinsMeshesLightsAndCameras()
        {
            // "a": Arm, Ball, Lamp, Cam
            Scene3D s = Load(F("bindAnimTime", 1, "a", 2, 1f));
            // Rendered at time 0, yet Arm shows its end rotation, because it is pinned at 1.
            Render(0);
            Assert.Equal(-1f, s.getMeshByName("arm").getTransformation(0).M13, 4);
            Assert.Equal(1f, s.getMeshByName("ball").BoundAnimTime);
            // Body does not contain a, so it keeps −1.
            Assert.Equal(-1f, s.getMeshByName("body").BoundAnimTime);
            Assert.Equal(1f, s.Lights[0].BoundAnimTime);
            Assert.Equal(1f, s.Cameras[0].BoundAnimTime);
        }

        [Fact]
        public void KatamariGlueMakesNearMeshesFollowTheParentUntilUnglued()
        {
            // Body at 3, Ball at 1: not within 1; "a" is two parents; then within 5 (Arm has a parent)
            Scene3D s = Load(F("moveMesh", 1, "body", 2, 3f, 3, 0f, 4, 0f), F("moveMesh", 1, "ball", 2, 1f, 3, 0f, 4, 0f),
                F("katamariGlueObjects", 1, "ball", 2, "body", 3, 1f), F("katamariGlueObjects", 1, "a", 2, "body", 3, 5f));
            Rig.AddPart(Rig.Timeline, "q", 1, 1, 0, F("katamariGlueObjects", 1, "ball", 2, "body+arm", 3, 5f));
            // From 2 s, Ball is unglued from Body.
            Rig.AddPart(Rig.Timeline, "r", 2, 1, 0, F("katamariUnglue", 1, "ball", 2, "body"));
            MyMesh body = s.getMeshByName("body"), ball = s.getMeshByName("ball");
            Render(0.5);
            Assert.Null(body.Parent);
            Render(1.5);
            // Once glued, Body hangs below Ball, while Arm, which already had a parent, stays
            // below Body.
            Assert.Same(ball, body.Parent);
            Assert.Same(body, s.getMeshByName("arm").Parent);
            // stays where it was, then moves with Ball
            Assert.Equal(3f, body.getTransformation(0).M41, 4);
            ball.Position = new Vector3(2, 0, 0);
            // Moving Ball from 1 to 2 carries Body from 3 to 4.
            Assert.Equal(4f, body.getTransformation(0).M41, 4);
            Render(2.5);
            Assert.Null(body.Parent);
            // Once unglued, Body has no parent and its stored inverse is reset to identity.
            Assert.Equal(Matrix.Identity, body.LocalKatamariInv);
        }

        [Fact]
        public void RollObjectTurnsTheMeshByTheDistanceMoved()
        {
            // size 1 (unit vertices), moved pi/4: 4 / pi * pi/4 = 1 radian about z
            Scene3D s = Load(F("moveMesh", 1, "ball", 2, (float)(Math.PI / 4), 3, 0f, 4, 0f), F("rollObject", 1, "ball", 2, 1f));
            Render(0.5);
            Matrix m = s.getMeshByName("ball").getTransformation(0.5f);
            // A 1-radian turn about z: M11 is cos 1 and M33 stays 1.
            Assert.Equal(Math.Cos(1), m.M11, 4);
            Assert.Equal(1f, m.M33, 4);
        }

        [Fact]
        public void MeshQueriesJoinNamePartsAndMaterials()
        {
            Scene3D s = Load();
            Func<string, string> q = x => string.Join(",", s.getMeshesByName(x).Select(m => m.Name));
            // A bare string matches names that contain it, ignoring case: B finds Body and Ball.
            Assert.Equal("Body,Ball", q("B"));
            // + joins two matches, listed in mesh order.
            Assert.Equal("Body,Arm", q("body+ARM"));
            // - removes a match: names containing b, minus Ball.
            Assert.Equal("Body", q("b-ball"));
            // # matches by material name: blu finds Blue, used by Arm and Ball.
            Assert.Equal("Arm,Ball", q("#blu"));
            Assert.Equal("Body,Arm", q("#red+arm"));
            // a leading - takes from all meshes
            Assert.Equal("Arm,Ball", q("-body"));
            // No match gives an empty list.
            Assert.Equal("", q("x"));
        }
    }
}
