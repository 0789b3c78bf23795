/*
 * Defines the scene base class that receives timeline calls, a helper scene that drives Direct3D
 * frame and render-target steps, and the Function element that holds one timeline call's
 * parameters, draws it and forwards input to them. Function.render(double, ...) looks up the scene
 * named by its first parameter through the track bar. It then calls that scene's fx with the
 * function name and the full parameter list, and SceneHelper.fx dispatches on that name to device
 * calls. The first parameter of each function is the target scene name, so the helper methods read
 * their own arguments from index 1 on. On the drawing side, render(Graphics, ...) stores the
 * function's bounds, and inside, click and the other hit tests rely on the bounds from the last
 * draw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Font = System.Drawing.Font;

namespace DemoEditor
{
    //base class for all scenes that are supposed to be rendered by DemoEditor
    public class Scene
    {
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        
        protected string name = "Scene";

        //virtual function for executing a timeline function
        public virtual void fx(string fxName, List<Parameter> parameters, double time,float deltaTime)
        {
            // Reaching this means a scene type without its own fx was targeted; the call is logged
            // and nothing else happens.
            Helper.verboseLine("Calling Scene::fx ==> you shouldn't do this ;-)");
        }
    }
    
    //basic scene needed for clearBuffer and other cool stuff ;-)
    public class SceneHelper : Scene
    {
        //dx device
        private Device device;

        //the trackbar taking care of this function call
        private TrackBar owner;

        //this holds the name of a RTS texture to be rendered to
        private _3DS.MyTexture rtsTexture = null;
        //constructor
        public SceneHelper(Device deviceIn, TrackBar owner)
        {
            // The device is what every helper call acts on; the track bar reference is only
            // stored.
            name = "SceneHelper";
            device = deviceIn;
            this.owner = owner;
        }

        //tools ;-)
        public override void fx(string fxName, List<Parameter> parameters, double time,float deltaTime)
        {
            // Dispatch is by exact, case-sensitive name; an unknown name is logged with the
            // runtime type name and ignored rather than thrown.
            switch (fxName)
            {
                    //parameters:
                    //1. scene name
                    //2. clear flags: 1: clear target, 2: clear Z-Buffer, 4: clear Stencil Buffer
                    //3. background color
                    //4. stencil color
                case "clearBuffers":
                    clearBuffers(parameters, time,deltaTime);
                    break;
                    
                    //1. scene name
                case "beginScene":
                    beginScene(parameters, time,deltaTime);
                    break;
                    //1. scene name
                case "endScene":
                    endScene(parameters, time,deltaTime);
                    break;

                    //1. scene name
                    //2. texture name to render to
                case "beginRTS":
                    beginRTS(parameters, time,deltaTime);
                    break;
                // Takes the same arguments as beginRTS: scene name, then render-target texture
                // name. endRTS needs only the scene name.
                case "beginRTSScreen":
                    beginRTSScreen(parameters, time, deltaTime);
                    break;
                case "endRTS":
                    endRTS(parameters, time,deltaTime);
                    break;

                    //1. scene name
                    //2. effect name
                    //3. parameter name
                    //4. fixed value
                case "setHLSLValue":
                    setHLSLValue(parameters, time, deltaTime);
                    break;
                // Arguments: 1. scene name, 2. flag value, where 1 enables alpha.
                case "setAlphaFlag":
                    setAlphaFlag(parameters, time, deltaTime);
                    break;
                default:
                    Helper.verboseLine("Function " + fxName + " doesn't exist in " + GetType().Name);
                    break;
            }
        }

        //call clear on device
        private void clearBuffers(List<Parameter> parameters, double time,float deltaTime)
        {
            // The flag set arrives as a float parameter and is truncated to int; for example, 3.0
            // means clear target and Z-buffer, and 7.0 adds the stencil bit.
            int Flags = (int)(parameters[1].ValFloat);
            //remove stencilbuffer-clear if stencil ain't enabled
            if (!device.RenderState.StencilEnable)
            {
                // Masking with 3 keeps the target (1) and Z-buffer (2) bits and drops stencil (4),
                // so a request of 7 becomes 3; the warning is only logged when the stencil bit was
                // actually set.
                if ((Flags & (int)ClearFlags.Stencil) == (int)ClearFlags.Stencil)
                    Helper.verboseLine("Stencil is not enabled but requested");
                //fix the flags
                Flags = Flags & 3;
            }
            // Parameter 4 is used as the stencil clear value; Z is always cleared to 1.0, the far
            // end of the depth range.
            int stencilValue = (int)(parameters[3].ValFloat);
            try
            {
                // A Direct3D failure from Clear is logged and swallowed, so one failing clear does
                // not abort the rest of the timeline.
                device.Clear((ClearFlags)Flags, parameters[2].Color, 1.0f, stencilValue);
            }
            catch (Microsoft.DirectX.DirectXException e)
            {
                Helper.verboseLine("dx error: " + e.ToString());
            }
        }
        //call BeginScene on device
        private void beginScene(List<Parameter> parameters, double time,float deltaTime)
        {
            // BeginScene and EndScene map straight onto the device; nothing here checks that they
            // are paired, which depends on the order of functions on the timeline.
            device.BeginScene();
        }
        //call EndScene
        private void endScene(List<Parameter> parameters, double time,float deltaTime)
        {
            device.EndScene();
        }

        /// <summary>
        /// Starts rendering into a named render-target texture with a viewport matching the texture
        /// size; for example, a 256x256 texture gets a 256x256 viewport at offset 0. The texture is
        /// kept in rtsTexture until endRTS closes it, so one render target is tracked at a time and
        /// a second beginRTS replaces the reference.
        /// </summary>
        private void beginRTS(List<Parameter> parameters, double time,float deltaTime)
        {
            //check if we want a different target than the backbuffer
            string RTSName = parameters[1].ValString;
            //texture name ok, get it and begin rendering
            rtsTexture = Helper.textureManager.getTextureByName(RTSName);
            // A name the texture manager cannot find or load gives null, which is refused like a
            // texture that is no render target.
            if (rtsTexture == null || !rtsTexture.IsRTS)
            {
                // rtsTexture is reset so a later endRTS only logs instead of ending a scene that
                // never began.
                Helper.verboseLine("beginRTS: Requested target texture is no RTS texture");
                rtsTexture = null;
                return;
            }

            // MaxZ must be set because a freshly created Viewport struct has all fields zero,
            // which would give an empty depth range.
            Viewport v = new Viewport();
            v.Width = rtsTexture.Width;
            v.Height = rtsTexture.Height;
            v.MaxZ = 1.0f;
            rtsTexture.RTS.BeginScene(rtsTexture.RenderSurface, v);
        }
        
        /// <summary>
        /// Works like beginRTS, but the viewport is taken from the device's current viewport
        /// instead of the texture size, so rendering happens at screen size; that size is also
        /// recorded on the texture as ViewPortWidth and ViewPortHeight.
        /// </summary>
        private void beginRTSScreen(List<Parameter> parameters, double time, float deltaTime)
        {
            //check if we want a different target than the backbuffer
            string RTSName = parameters[1].ValString;
            //texture name ok, get it and begin rendering
            rtsTexture = Helper.textureManager.getTextureByName(RTSName);
            if (rtsTexture == null || !rtsTexture.IsRTS)
            {
                Helper.verboseLine("beginRTS: Requested target texture is no RTS texture");
                rtsTexture = null;
                return;
            }

            Viewport v = new Viewport();
            Viewport oldViewPort = Helper.textureManager.Device.Viewport;
            v.Width = oldViewPort.Width;
            v.Height = Helper.textureManager.Device.Viewport.Height;
            rtsTexture.ViewPortHeight = v.Height;
            rtsTexture.ViewPortWidth = v.Width;
            v.MaxZ = 1.0f;

            rtsTexture.RTS.BeginScene(rtsTexture.RenderSurface, v);
        }
        
        /// <summary>
        /// Closes the render target opened by beginRTS or beginRTSScreen and clears the reference,
        /// so a repeated endRTS only logs instead of ending the same surface twice.
        /// </summary>
        private void endRTS(List<Parameter> parameters, double time,float deltaTime)
        {
            if (rtsTexture == null)
            {
                //Error
                Helper.verboseLine("call to endRTS w/o beginRTS");
                return;
            }
            rtsTexture.RTS.EndScene(Filter.None);
            rtsTexture = null;
        }

        //set value for the effects with that name
        private void setHLSLValue(List<Parameter> parameters, double time, float deltaTime)
        {
            //2. effect name
            string EffectName = parameters[1].ValString;
            //3. parameter name
            string ParamName = parameters[2].ValString;
            //4. fixed value
            float FixedValue = parameters[3].getFloatValue((float)time, deltaTime);
            //global parameter passing
            if (ParamName == "")
                return;
            //get all effects with that name
            List<_3DS.MyEffect> Effects = Helper.getEffectsByName(EffectName);
            // The value comes from getFloatValue with the current time, so it follows the
            // parameter's animation rather than a stored constant. An empty parameter name returns
            // before any lookup, and when no effect matched the name the call only logs.
            if (Effects.Count == 0)
            {
                //this information might be too much ;-)
                Helper.verboseLine("No effects with name " + EffectName + " found");
                return;
            }
            // Every effect sharing the name gets the same value; entries without a loaded Effect
            // are skipped.
            foreach (_3DS.MyEffect mFx in Effects)
            {
                //test if this effect really exists
                if (mFx.Effect == null)
                    continue;
                // SetValue throws when the effect lacks the named parameter; the error is only
                // logged when the name matched a single effect, so a name shared by many effects
                // does not flood the log.
                try
                {
                    //set the effect
                    mFx.Effect.SetValue(ParamName, FixedValue);
                }
                catch (Exception)
                {
                    //give only one error if we are only talking about one object
                    if (Effects.Count == 1)
                        Helper.verboseLine("Effect " + mFx.Name + " has no value " + ParamName);
                }
            }
        }

        /// <summary>
        /// Only exactly 1.0 turns alpha on; any other value, such as 0.5 or 2.0, turns it off. The
        /// flag lives on Helper, not on this scene.
        /// </summary>
        private void setAlphaFlag(List<Parameter> parameters, double time, float deltaTime)
        {
            float value = parameters[1].ValFloat;
            if (value == 1.0f)
                Helper.AlphaEnable = true;
            else
                Helper.AlphaEnable = false;
        }
    }

    //a demoEditor function
    public class Function
    {
        //name of the function
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        //the parameters it holds
        private List<Parameter> parameters = new List<Parameter>();
        
        //the scene in which it exists
        private string sceneName;
        public string SceneName
        {
            get { return sceneName; }
            set { sceneName = value; }
        }

        //stuff for drawing
        private bool isShowingUnbound = true;
        /// <summary>
        /// When false, the parameters are not listed and only their count is drawn at the right
        /// edge of the header.
        /// </summary>
        private bool unfolded;
        public bool Unfolded
        {
            get { return unfolded; }
            set { unfolded = value; }
        }
        /// <summary>
        /// Bounds from the last render call; inside and click test against these, so they are all
        /// zero until the function has been drawn once.
        /// </summary>
        private float left, top, width, height;
        private bool showHighlighted;
        public bool ShowHighlighted
        {
            get { return showHighlighted; }
            set { showHighlighted = value; }
        }
        private string hint;
        public string Hint
        {
            get { return hint; }
            set { hint = value; }
        }
        
        private TrackBar owner;
        public TrackBar Owner
        {
            get { return owner; }
            set { owner = value; }
        }
        
        private Graphics myGraph;

        private Part ownerPart;
        public Part OwnerPart
        {
            get { return ownerPart; }
            set { ownerPart = value; }
        }

        //constructor
        public Function(string sceneName, string fctName)
        {
            SceneName = sceneName;
            Name = fctName;
        }

        //clone the function and all its parameters
        public Function clone(Dictionary<Parameter, Parameter> translation)
        {
            // Copies the display state and creates a copy of each parameter through
            // Parameter.clone, handing each call the same translation dictionary. OwnerPart is not
            // copied, and addParameter makes the new function the owner of each copied parameter.
            Function f = new Function(SceneName, Name);
            f.Owner = owner;
            f.Unfolded = Unfolded;
            f.ShowHighlighted = ShowHighlighted;
            f.Hint = Hint;
            foreach (Parameter oldPar in parameters)
            {
                f.addParameter(oldPar.clone(translation));
            }
            return f;
        }

        //add parameter to this part
        public void addParameter(Parameter par)
        {
            // The back-reference lets the parameter reach its function; showDynamicParameters sets
            // the same reference by hand when it adds parameters directly.
            parameters.Add(par);
            par.OwnerFunction = this;
        }

        //render function and the active parameters
        public float render(Graphics graphics, float left, float top, float width, bool isShowingUnbound)
        {
            // Draws the header only when unbound parameters are shown, then the parameters below
            // it, and returns the total height drawn. The bounds are stored because the hit tests
            // use them afterwards.
            this.left = left;
            this.top = top;
            this.width = width;
            Pen p = null;
            float height;
            this.isShowingUnbound = isShowingUnbound;
            if (isShowingUnbound)
            {
                p = new Pen(Brushes.Silver, 1.0f);
                height = Configuration.functionHeight;
                myGraph = graphics;
                //render background
                if ((height > 0) && (width > 0))
                    graphics.FillRectangle(Configuration.getBrushForColor(Color.LightSkyBlue), left, top, width, height);
                graphics.DrawRectangle(p, left, top, width, height);
                // The current clip is saved so the header's own clip can be undone once the name
                // is drawn.
                Region previousClip = new Region(graphics.VisibleClipBounds);
                int drawingTop = (int)top;
                // The clip top is pushed down to the position bar height so a header scrolled
                // partly above it does not paint its name over the bar; the text itself still
                // starts at top.
                if (drawingTop < Configuration.heightPositionBar)
                    drawingTop = (int)Configuration.heightPositionBar;

                using (Region clip = new Region(new Rectangle((int)left, drawingTop, (int)width, (int)height)))
                    graphics.Clip = clip;
                using (FontFamily family = new FontFamily(Configuration.fontName))
                using (Font font = new Font(family, Configuration.fontHeightFunction, FontStyle.Italic, GraphicsUnit.Pixel))
                    graphics.DrawString(
                        name,
                        font,
                        Brushes.Black,
                        left,
                        top);
                graphics.Clip = previousClip;
                previousClip.Dispose();
            }
            else
                height = 0.0f;
            // With unbound parameters hidden, the header takes no space, so the first parameter
            // starts at the function's own top.
            this.height = height;
            float totalHeight = height;
            float parameterTop = top;

            //nice, lets render the parameters now
            if (unfolded || !isShowingUnbound)
            {
                foreach (Parameter par in parameters)
                {
                    // Each parameter goes below the previous element. For example, with top 100
                    // and a header 20 tall, the first parameter starts at 120, and if it returns
                    // 15 the next one starts at 135.
                    parameterTop += height;
                    height = par.render(graphics, left, parameterTop, width,isShowingUnbound);
                    totalHeight += height;
                }
            }
            else
            {
                // Folded: the count is drawn right-aligned against the right edge, for example "4"
                // for four parameters.
                if (parameters.Count > 0)
                {
                    //render parameter count
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Far;
                    using (FontFamily family = new FontFamily(Configuration.fontName))
                    using (Font font = new Font(family, Configuration.fontHeightNumber, FontStyle.Regular, GraphicsUnit.Pixel))
                        graphics.DrawString(
                            "" + parameters.Count,
                            font,
                            Brushes.Black,
                            left + width,
                            top, format);
                    format.Dispose();
                }
            }
            if (isShowingUnbound)
            {
                if (ShowHighlighted)
                {
                    // The red outline spans the header and all parameters; the minus one keeps its
                    // bottom line inside the drawn height.
                    graphics.DrawRectangle(Pens.Red, left, top, width, totalHeight - 1.0f);
                }
                // The pen exists only when the header was drawn, so it is disposed only in this
                // branch.
                p.Dispose();
            }
            // The stored height becomes the full height, so inside covers the parameters too,
            // while click uses functionHeight alone for the header row.
            this.height = totalHeight;
            return totalHeight;
        }

        //return the height of the function using the saved bounds
        public float getHeight(bool isShowingUnbound)
        {
            // Computes the same total as render without drawing. With a header 20 tall and two
            // unfolded parameters of 15 each, the result is 50. With unbound parameters hidden,
            // the header counts 0 and the parameters always count.
            float height = Configuration.functionHeight;
            if (!isShowingUnbound)
                height = 0.0f;
            
            if (unfolded || !isShowingUnbound)
            {
                foreach (Parameter par in parameters)
                {
                    height += par.getHeight(isShowingUnbound);
                }
            }
            return height;
        }

        //return true if the given coordinates are inside the function element
        public bool inside(float x, float y)
        {
            // Edges count as inside; the test uses the full height stored by the last render,
            // header plus any drawn parameters.
            if ((x >= left) && (x <= (left + width)))
            {
                if ((y >= top) && (y <= (top + height)))
                {
                    return true;
                }
            }
            return false;
        }

        //return the type of element that is at the given coordinates
        public string getTypeAtPoint(float x, float y)
        {
            //test the parameters
            foreach (Parameter par in parameters)
            {
                // Any parameter containing the point wins; otherwise "function" is returned
                // without checking the function's own bounds.
                if (par.inside(x, y))
                    return "parameter";
            }
            return "function";
        }
        //return the parameter at the given position
        public Parameter getParameterAtPoint(float x, float y)
        {
            //test the parameters
            foreach (Parameter par in parameters)
            {
                // The first match in list order is returned; null when no parameter contains the
                // point.
                if (par.inside(x, y))
                    return par;
            }
            return null;
        }
        /// <summary>
        /// Brings the dynamic parameters in line with the HLSL parameters of the mesh named by
        /// parameter 2, in the scene named by parameter 1. It only acts when that scene's type name
        /// is Scene3D.
        /// </summary>
        private void showDynamicParameters()
        {
            //check if changeMeshParams is wanted
            Scene s = owner.getSceneByName(parameters[0].ValString);
            if ((s == null) || (s.GetType().Name != "Scene3D"))
                return;

            //2. name of the mesh
            _3DS.MyMesh m = ((Scene3D)s).getMeshByName(parameters[1].ValString);
            // With no mesh found the list is null, so the RemoveAll below drops every dynamic
            // parameter.
            List<Parameter> hlslParameters = (m != null) ? m.getHLSLParameters() : null;
            // Dynamic parameters the current mesh's effect no longer has are removed; the ones it
            // still has stay, with their values, and only new ones are added.
            parameters.RemoveAll(p => p.Dynamic && (hlslParameters == null || !hlslParameters.Exists(h => h.Name == p.Name)));
            if (m != null)
            {
                if (hlslParameters != null)
                {
                    foreach(Parameter par in hlslParameters)
                    {
                        // A name match keeps the existing dynamic parameter and its value;
                        // otherwise the object from the mesh's list is added as is, after it is
                        // given this function and the track bar as owners.
                        if (parameters.Exists(p => p.Dynamic && p.Name == par.Name))
                            continue;
                        par.OwnerFunction = this;
                        par.Owner = owner;
                        this.parameters.Add(par);
                    }
                }
            }
        }
        //deal with mouse clicks
        public void click(float x, float y, Point screenCord, MouseButtons buttons, Keys modifiers)
        {
            //pull parameters from according mesh/light/camera
            setParametersFromTargetObject();
            // The parameters were first handed to the targeted mesh, light or camera. Only the
            // header row, functionHeight tall, toggles folding, and only while unbound parameters
            // are shown; otherwise the click falls through to the parameters.
            if ((x >= left) && (x <= (left + width)))
            {
                if ((y >= top) && (y <= (top + Configuration.functionHeight)))
                    if (isShowingUnbound)
                    {
                        Unfolded = !Unfolded;
                        return;
                    }

                //set the scene for all parameters to this scene
                setSceneForParameters();
                //test the parameters
                foreach (Parameter par in parameters)
                    if (par.inside(x, y))
                    {
                        // Every parameter containing the point gets the click, not just the first.
                        // After this, changeMeshParams rebuilds its dynamic list, since the mesh
                        // named in parameter 2 may have changed.
                        par.click(x, y, screenCord, buttons, modifiers);
                    }
                //dynamic parameters are not pulled with setParameters... do that here
                if (name == "changeMeshParams")
                    showDynamicParameters();
            }
        }

        /// <summary>
        /// Points every parameter at the scene named by the first parameter. When no scene has that
        /// name, the parameters keep their previous scene. The list must hold at least one
        /// parameter, since index 0 is read.
        /// </summary>
        public void setSceneForParameters()
        {
            Scene s = owner.getSceneByName(parameters[0].ValString);
            if (s != null)
            {
                for (int i = 0; i < parameters.Count; i++)
                {
                    parameters[i].Scene = s;
                }
            }
        }
        private bool isParameterDynamic(Parameter p) { return p.Dynamic; }

        /// <summary>
        /// Chosen by function name, changeMesh, changeLight or changeCamera: the object named by
        /// parameter 2 in the Scene3D named by parameter 1 gets the parameter list through its
        /// setParameters. Other names, non-3D scenes or unknown objects leave everything as it is.
        /// </summary>
        public void setParametersFromTargetObject()
        {
            Scene s = owner.getSceneByName(parameters[0].ValString);
            if ((s == null) || (s.GetType().Name != "Scene3D"))
                return;

            switch (name)
            {
                case "changeMesh":
                    _3DS.MyMesh m = ((Scene3D)s).getMeshByName(parameters[1].ValString);
                    if (m != null)
                        m.setParameters(parameters);
                    break;

                case "changeLight":
                     _3DS.MyLight l = ((Scene3D)s).getLightByName(parameters[1].ValString);
                    if (l != null)
                        l.setParameters(parameters);
                    break;
                case "changeCamera":
                    _3DS.Camera c = ((Scene3D)s).getCameraByName(parameters[1].ValString);
                    if (c != null)
                        c.setParameters(parameters);
                    break;
            }
        }

        //move the inner content of a part ;-)
        Parameter foundParameter = null;
        /// <summary>
        /// Passes the press to each parameter under the point and remembers the last one, since
        /// later matches overwrite earlier ones. The field is reset on every press, so a press
        /// outside all parameters stops moveInsidePartMovement from forwarding drags.
        /// </summary>
        public void moveInsidePart(float x, float y)
        {
            foundParameter = null;
            foreach (Parameter p in parameters)
            {
                if (p.inside(x, y))
                {
                    p.moveInsidePart(x, y);
                    foundParameter = p;
                }
            }
        }

        /// <summary>
        /// Returns true when a drag was forwarded to the parameter found by moveInsidePart, and
        /// false otherwise.
        /// </summary>
        public bool moveInsidePartMovement(float x, float y)
        {
            if (foundParameter != null)
            {
                foundParameter.moveInsidePartMovement(x, y);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parameters under the point show their own hints; the function's hint appears only when
        /// none of them matched.
        /// </summary>
        public void showHint(float x, float y)
        {
            bool hintShownFromParameter = false;
            foreach (Parameter par in parameters)
            {
                if (par.inside(x, y))
                {
                    par.showHint(x, y);
                    hintShownFromParameter = true;
                }
            }
            if(!hintShownFromParameter)
                Form1.showTooltip(hint,(int)x,(int)y);
        }

        //cleanup
        public void clearAll()
        {
            // Each parameter cleans itself up before the list is emptied.
            foreach (Parameter par in parameters)
            {
                par.clearAll();
            }
            parameters.Clear();
        }
        //serialization
        public void saveToFile(System.IO.BinaryWriter bw)
        {
            // Format: the qualified name "Scene.Function", the folded flag, the parameter count,
            // then each parameter in list order.
            bw.Write(SceneName + "." + Name);
            bw.Write(Unfolded);
            bw.Write(parameters.Count);
            foreach (Parameter par in parameters)
            {
                par.saveToFile(bw);
            }
        }
        //unserialization
        public void loadFromFile(System.IO.BinaryReader br)
        {
            // Reading starts at the folded flag, so the caller must already have read the
            // qualified name. Values are read into the existing parameters in list order, so the
            // list must already hold the same parameters as when it was saved.
            Unfolded = br.ReadBoolean();
            int parameterCount = br.ReadInt32();
            foreach (Parameter par in parameters)
            {
                par.loadFromFile(br);
            }
        }

        public bool setCursor(float x, float y)
        {
            foreach (Parameter par in parameters)
            {
                if (par.inside(x, y))
                {
                    return par.setCursor(x, y);
                }
            }
            return false;
        }
        //try to perform the function
        public void render(double timefrac, TrackBar tb, float deltaTime)
        {
            //get the scene that will be hit by this function
            string targetSceneName = parameters[0].ValString;
            // The scene is resolved on every call from the name in parameter 1; a missing scene is
            // logged and the function is skipped for this frame.
            Scene scene = tb.getSceneForFunction(targetSceneName);
            if (scene == null)
            {
                Helper.verboseLine("Scene \"" + targetSceneName + "\" not found");
                return;
            }
            // Exceptions from the scene are logged together with the function name and then
            // rethrown to the caller.
            try
            {
                scene.fx(Name, parameters, timefrac,deltaTime);
            }
            catch (Exception e)
            {
                Helper.verboseLine("DX Exception " + e.ToString() + " at " + e.StackTrace);
                Helper.verbose("In function \"" + name + "\"");
                throw e;
            }
        }

        /// <summary>
        /// Every parameter under the point toggles its binding, and toggleHidden below does the
        /// same for visibility.
        /// </summary>
        public void toggleBound(float x, float y)
        {
            foreach (Parameter p in parameters)
            {
                if (p.inside(x, y))
                {
                    p.toggleBound(x, y);
                }
            }
        }
        public void toggleHidden(float x, float y)
        {
            foreach (Parameter p in parameters)
            {
                if (p.inside(x, y))
                {
                    p.toggleHidden(x, y);
                }
            }
        }

        public void deselectAll()
        {
            foreach (Parameter p in parameters)
            {
                p.Selected = false;

            }
        }

        //add all names of files this part uses to this list
        public void addUsedFiles(List<string> usedFiles)
        {
            foreach (Parameter par in parameters)
            {
                par.addUsedFiles(usedFiles);
            }
        }

        /// <summary>
        /// Both MIDI calls are passed to every parameter; nothing here filters by channel.
        /// </summary>
        public void removeMidiConnection(int channel)
        {
            foreach(Parameter par in parameters)
            {
                par.removeMidiConnection(channel);
            }
        }
        public void promoteMIDIValue(int channel, float value)
        {
            foreach (Parameter par in parameters)
            {
                par.promoteMIDIValue(channel, value);
            }
        }
        //output name and all parameters
        public void dump()
        {
            Helper.verboseLine("   " + sceneName + "->" + name);
            foreach (Parameter par in parameters)
                par.dump();
        }
        //return midi linked parameter
        public Parameter getParameterForMidiChannel(int channel)
        {
            // Returns the first parameter bound to the channel, or null if none is.
            foreach (Parameter par in parameters)
                if (par.MidiChannelBound == channel)
                    return par;
            return null;
        }

        public Parameter getParameterForID(int id)
        {
            foreach (Parameter par in parameters)
                if (par.ID == id)
                    return par;
            return null;
        }

        /// <summary>
        /// Turns each parameter's stored ReferencedParamID into an object reference by looking it
        /// up in the track bar; the overload below does the same against a template library.
        /// </summary>
        public void setParamReferences(TrackBar tb)
        {
            foreach (Parameter par in parameters)
                par.ReferencedParam = tb.getParameterForID(par.ReferencedParamID);
        }
        public void setParamReferences(TemplateLibrary tl)
        {
            foreach (Parameter par in parameters)
                par.ReferencedParam = tl.getParameterForID(par.ReferencedParamID);
        }

        public bool isParameterInFunction(Parameter par)
        {
            foreach (Parameter p in parameters)
            {
                if (p == par)
                    return true;
            }
            return false;
        }

        public void translateReferences(Dictionary<Parameter, Parameter> translation)
        {
            foreach (Parameter par in parameters)
                par.translateReferences(translation);
        }
        public void generateIDs()
        {
            foreach (Parameter par in parameters)
                par.generateIDs();
        }

        /// <summary>
        /// Maps the bound parameter's value to a 0 to 1 fraction of its range: Min 0, Max 10 and a
        /// value of 2.5 give 0.25. NaN means no parameter here is bound to the channel.
        /// </summary>
        public float getMidiSliderValue(int channel)
        {
            foreach (Parameter par in parameters)
            {
                if (par.MidiChannelBound == channel)
                    return (par.ValFloat - par.Min) / (par.Max - par.Min);
            }
            return float.NaN;
        }

    }
}
