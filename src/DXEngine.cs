/*
 * Wraps one Direct3D device that draws either into the edit panel or into a separate full-screen
 * form, chosen by the track bar's Fullscreen flag. The constructor calls init, which creates the
 * device only on its first run. Each run of init reapplies render and sampler state, passes the
 * device to Helper and, in full screen, registers render-target textures. startUp then gives the
 * track bar three scenes bound to the device. render wraps the track bar's render call in a
 * stopwatch to produce averaged frame times. When DeviceLost is set, canRender polls the device
 * and resets and reinitialises it once that is allowed.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace DemoEditor
{
    public class DXEngine
    {
        /// <summary>
        /// Restarted on every frame by startFrame. It is static, so all instances share it and the
        /// other timing fields.
        /// </summary>
        private static Stopwatch frameWatch = new Stopwatch();
        /// <summary>
        /// Average seconds per frame, refreshed only on every tenth frame by endFrame.
        /// </summary>
        private static double timeDelta = 0.0f;
        private static double timeCurrent = 0.0f;
        /// <summary>
        /// Running total of frame seconds and a frame counter; both are cleared when the counter
        /// reaches 10.
        /// </summary>
        private static double timeDeltaSum = 0.0f;
        private static int fpsSumCounter = 0;
        private static double fpsCurrent = 0.0;

        private Device device = null;
        private Microsoft.DirectX.Direct3D.Font font = null;
        private TrackBar tb;

        System.Windows.Forms.Panel panel;
        private static bool deviceLost = false;

        /// <summary>
        /// Candidate formats in order of preference; getColorBufferFormat returns the first one the
        /// adapter supports, and the constructor logs each one that is available.
        /// </summary>
        static Format[] poss_formats = new Format[]
			{
				Format.A8R8G8B8,Format.X8R8G8B8,Format.X8B8G8R8,Format.R8G8B8G8,Format.R8G8B8,Format.G8R8G8B8,
				Format.A8B8G8R8,Format.A16B16G16R16,Format.A2R10G10B10,Format.A32B32G32R32F,Format.A16B16G16R16F,
				Format.A2B10G10R10,Format.G16R16,Format.G16R16F,Format.G32R32F,
			};
      
        public Device Device
        {
            get { return device; }
        }

        public bool DeviceLost
        {
            get { return deviceLost; }
            set { deviceLost = value; }
        }

        /// <summary>
        /// init must run before the capability logging below, since that is where the device is
        /// created.
        /// </summary>
        public DXEngine(Panel demoPanel, TrackBar tbIn)
        {
            Helper.verboseLine("Engine.startup()");
            tb = tbIn;
            panel = demoPanel;

            init();

            Helper.verboseLine("max lights " + device.DeviceCaps.MaxActiveLights);
            Helper.verboseLine("point size " + device.DeviceCaps.MaxPointSize);
            Helper.verboseLine("max primitives per call " + device.DeviceCaps.MaxPrimitiveCount);
            Helper.verboseLine("max textures " + device.DeviceCaps.MaxSimultaneousTextures);
            Helper.verboseLine("max texture aspect " + device.DeviceCaps.MaxTextureAspectRatio);
            Helper.verboseLine("max texture size " + device.DeviceCaps.MaxTextureWidth + "x" + device.DeviceCaps.MaxTextureHeight);
            Helper.verboseLine("max render targets " + device.DeviceCaps.NumberSimultaneousRts);
            Helper.verboseLine("max vert index " + device.DeviceCaps.MaxVertexIndex);
            Helper.verboseLine("vertex shader v" + device.DeviceCaps.VertexShaderVersion.Major + "." + device.DeviceCaps.VertexShaderVersion.Minor);
            Helper.verboseLine("pixel shader v" + device.DeviceCaps.PixelShaderVersion.Major + "." + device.DeviceCaps.PixelShaderVersion.Minor);
            Helper.verboseLine("max vertex shader constants " + device.DeviceCaps.MaxVertexShaderConst);
            Helper.verboseLine("max pixel shader arithmetic value " + device.DeviceCaps.PixelShader1xMaxValue);
            Helper.verboseLine("max ps temps " + device.DeviceCaps.PixelShaderCaps.NumberTemps);
            Helper.verboseLine("max ps instruction slots " + device.DeviceCaps.PixelShaderCaps.NumberInstructionSlots);
            Helper.verboseLine("max ps nesting " + device.DeviceCaps.PixelShaderCaps.DynamicFlowControlDepth);

            if (Helper.VerboseFlag)
            {
                foreach (Format adapterFormat in poss_formats)
                {
                    // The same format is passed as both display and back-buffer format, with
                    // windowed set to false, so this tests for full-screen support.
                    if (Manager.CheckDeviceType(0, DeviceType.Hardware, adapterFormat, adapterFormat, false))
                        Helper.verboseLine("Colorbuffer format " + adapterFormat.ToString() + " available");
                }

                foreach (Format renTarForm in poss_formats)
                {
                    // Tests each format as a render-target texture against an X8R8G8B8 display
                    // mode.
                    if (Manager.CheckDeviceFormat(0, DeviceType.Hardware, Format.X8R8G8B8, Usage.RenderTarget, ResourceType.Textures, renTarForm))
                        Helper.verboseLine("Rendertarget format " + renTarForm.ToString() + " available");
                }
            }

            // A failure to create the overlay font ends the program through Helper.errorExit.
            try
            {
                font = new Microsoft.DirectX.Direct3D.Font(device, new System.Drawing.Font("BitStream Vera Sans Mono", 9, System.Drawing.FontStyle.Regular));
            }
            catch (DirectXException ex)
            {
                Helper.errorExit(ex.ToString());
            }

        }

        /// <summary>
        /// Takes the mode from the track bar's Fullscreen flag; canRender also calls this overload
        /// after a reset.
        /// </summary>
        public void init()
        {
            init(tb.Fullscreen);
        }

        /// <summary>
        /// The presentation parameters built below are used only when a device is created. On later
        /// calls the existing device is kept and only its state is set again.
        /// </summary>
        public void init(bool fullScreen)
        {
            try
            {

                // Set all of the presentation parameters needed to create a device
                PresentParameters presentParams = new PresentParameters();

                // Create the device
                if (fullScreen)
                {
                    Helper.verboseLine("Running in fullscreen");
                    presentParams.Windowed = false;
                    presentParams.SwapEffect = SwapEffect.Discard;
                    presentParams.EnableAutoDepthStencil = true;
                    // The back buffer size and refresh rate come from the track bar's owner, read
                    // as a StartupDialog.
                    presentParams.BackBufferWidth = (tb.Owner as StartupDialog).ResWidth;
                    presentParams.BackBufferHeight = (tb.Owner as StartupDialog).ResHeight;
                    presentParams.BackBufferCount = 1;
                    presentParams.BackBufferFormat = getColorBufferFormat();
                    // The depth format must be supported together with the chosen back-buffer
                    // format, so it is looked up after that format.
                    presentParams.AutoDepthStencilFormat = this.getDepthBufferFormat(presentParams.BackBufferFormat);
                    presentParams.FullScreenRefreshRateInHz = (tb.Owner as StartupDialog).ResFreq;
                    
                    if (Helper.Synced)
                        presentParams.PresentationInterval = PresentInterval.One;
                    else
                        presentParams.PresentationInterval = PresentInterval.Default;

                    // Lets the driver throw away depth-stencil contents after each present.
                    presentParams.PresentFlag = PresentFlag.DiscardDepthStencil;
                    presentParams.MultiSample = Helper.AAType;

                    Helper.verbose(presentParams.ToString());
                    // Full screen uses a new form with an empty cursor in place of the edit panel. A
                    // device that was reset is kept, with its window, since the scenes hold it.
                    if (device == null)
                    {
                        Form window = new System.Windows.Forms.Form();
                        window.Cursor = new Cursor(this.GetType(), "EmptyCursor.cur");
                        window.Show();
                        presentParams.DeviceWindow = window;
                        device = new Device(0, DeviceType.Hardware, window, CreateFlags.HardwareVertexProcessing, presentParams);
                    }
                }
                else
                {
                    Helper.verboseLine("Running in edit mode");
                    presentParams.Windowed = true;
                    presentParams.SwapEffect = SwapEffect.Discard;
                    presentParams.BackBufferCount = 1;
                    presentParams.EnableAutoDepthStencil = true;
                    presentParams.AutoDepthStencilFormat = DepthFormat.D16;
                    presentParams.MultiSample = Helper.AAType;

                    // In edit mode the device renders into the edit panel, and the back buffer
                    // size is left to Direct3D.
                    if (device == null)
                        device = new Device(0, DeviceType.Hardware, panel, CreateFlags.HardwareVertexProcessing, presentParams);
                }

                // The device is passed to Helper each time init runs, including after a reset.
                Helper.setDevice(device);

                device.RenderState.ZBufferWriteEnable = true;
                device.RenderState.ZBufferEnable = true;
                // With these blend factors the output is source times alpha plus destination times
                // (1 − alpha). For example, alpha 0.25 keeps 75% of what is already on screen.
                device.RenderState.DestinationBlend = Blend.InvSourceAlpha;
                device.RenderState.SourceBlend = Blend.SourceAlpha;
                device.RenderState.DiffuseMaterialSource = ColorSource.Material;
                device.RenderState.AlphaBlendEnable = true;


                // Applies the same filtering and wrap addressing to every texture stage the device
                // reports, so any stage a scene samples behaves the same way.
                for (int i = 0; i < device.DeviceCaps.MaxSimultaneousTextures; i++)
                {
                    device.SamplerState[i].MagFilter = TextureFilter.Linear;
                    device.SamplerState[i].MinFilter = TextureFilter.Linear;
                    device.SamplerState[i].MipFilter = TextureFilter.Linear;
                    device.SamplerState[i].AddressU = TextureAddress.Wrap;
                    device.SamplerState[i].AddressV = TextureAddress.Wrap;
                    device.SamplerState[i].MaxAnisotropy = 16;
                    device.SamplerState[i].MipMapLevelOfDetailBias = 0.0f;
                    device.SamplerState[i].SrgbTexture = false;
                }
            }
            catch (DirectXException ex)
            {
                // Any Direct3D error during setup ends the program here.
                Helper.errorExit(ex.ToString());
            }

            // Subscribes OnLostDevice to the device's lost event.
            device.DeviceLost += new EventHandler(this.OnLostDevice);

            if (tb.Fullscreen)               // only load rts tex in fullscreen (since we cant see them in edit mode anyway
            {
		
                // Render-target textures at the listed sizes; the last four calls pass true as an
                // extra argument.
                Helper.textureManager.addRTSTexture(256, 256, "RTS_256x256_1.jpg");
                Helper.textureManager.addRTSTexture(256, 256, "RTS_256x256_2.jpg");
                Helper.textureManager.addRTSTexture(256, 256, "RTS_256x256_3.jpg");
                Helper.textureManager.addRTSTexture(512, 512, "RTS_512x512.jpg");
                Helper.textureManager.addRTSTexture(1024, 1024, "RTS_1024x1024.jpg");
                Helper.textureManager.addRTSTexture(2048, 2048, "RTS_2048x2048.jpg");
                Helper.textureManager.addRTSTexture(512, 512, "RTS_512x512_RG32F.jpg",true);
                Helper.textureManager.addRTSTexture(1024, 1024, "RTS_1024x1024_RG32F.jpg", true);
                Helper.textureManager.addRTSTexture(1024, 1024, "RTS_1024x1024_2_RG32F.jpg", true);
                Helper.textureManager.addRTSTexture(2048, 2048, "RTS_2048x2048_RG32F.jpg", true);


            }

            Helper.verboseLine("Backbuffer format:");
            // The back buffer and depth surface descriptions are logged for diagnosis.
            // Both surface references are released again, since a reset fails while any is held.
            SurfaceDescription backBufferDescription;
            using (Surface backBuffer = device.GetBackBuffer(0, 0, BackBufferType.Mono))
                backBufferDescription = backBuffer.Description;
            Helper.verbose(backBufferDescription.ToString());
            Helper.verboseLine("Depth/stencil buffer format:");
            using (Surface depthStencil = device.DepthStencilSurface)
                Helper.verbose(depthStencil.Description.ToString());
        }

        /// <summary>
        /// Must run after construction, because each scene is handed the device created by init.
        /// </summary>
        public void startUp()
        {
            tb.addScene(new SceneHelper(device, tb));
            tb.addScene(new Scene3D(device, tb));
            tb.addScene(new Scene2D(device, tb));
        }

        /// <summary>
        /// Event-callback for Direct3D Device LOST Event
        /// </summary>
        private void OnLostDevice(object sender, EventArgs e)
        {
            // Returns in both cases. deviceLost is changed only through the DeviceLost property
            // and canRender.
            if (Helper.IsClosing)
                return;
        }

        /// <summary>
        /// Resets with the current parameters but does not call init, so the state init sets is not
        /// applied again here.
        /// </summary>
        public void resetDevice()
        {
            if(device!=null)
                device.Reset(new PresentParameters[] { device.PresentationParameters });
        }

        // returns true iff it is save to render
        public bool canRender()
        {
            // Fast path: while no loss has been flagged, no device query is made.
            if (deviceLost == false)
                return true;

          
            int result;
            // Asks Direct3D whether the device is usable, still lost, or lost but ready to be
            // reset.
            device.CheckCooperativeLevel(out result);

            switch (result)
            {
                // The device cannot be reset yet; each later call asks again.
                case (int)ResultCode.DeviceLost:
                    Helper.verboseLine("Device lost");

                    // we can't do anything so don't render
                    return false;

                case (int)ResultCode.DeviceNotReset:
                    try
                    {
                        // Resets with the current presentation parameters, then runs init to set
                        // up state and resources again on the same device.
                        device.Reset(new PresentParameters[] { device.PresentationParameters });

                        // reset was possible so recreate all resources and reinit all state settings of the device
                        init();

                        Helper.verboseLine("Device reset");
                        deviceLost = false;
                        return true;
                    }
                    catch (DirectXException ex)
                    {
                        // A reset that fails because the device was lost again returns false, so
                        // the next frame tries again. Any other error is rethrown to the caller.
                        Helper.verboseLine("Device not reset => error");
                        // if the error is "Device Lost" we have to rebuild the device, else
                        // there is something wrong
                        if (ex.ErrorCode == (int)ResultCode.DeviceLost)
                            return false;
                        throw ex;
                    }

                // The device came back without a reset, so the flag is cleared and drawing
                // resumes.
                case (int)ResultCode.Success:
                    Helper.verboseLine("Device successfully reclaimed");
                    deviceLost = false;
                    return true;

                // Any other status is raised as a DirectXException carrying the raw code.
                default:
                    Helper.verboseLine("Unknown cooperative level");
                    DirectXException e = new DirectXException();
                    e.ErrorCode = result;
                    throw e;
            }
        }

        // find the first colorbuffer format which is available
        public static Format getColorBufferFormat()
        {
            // Example: if A8R8G8B8 fails the check and X8R8G8B8 passes, X8R8G8B8 is returned. If
            // no format passes, the result is Format.Unknown.
            foreach (Format adapterFormat in poss_formats)
            {
                if (Manager.CheckDeviceType(0, DeviceType.Hardware, adapterFormat, adapterFormat, false))
                    return adapterFormat;
            }

            return Format.Unknown;
        }

        // find the first depthbuffer format with the given colorbuffer which is available
        public DepthFormat getDepthBufferFormat(Format colBufForm)
        {
            // Formats with a stencil are tried before D24X8 and D32; DepthFormat.Unknown is
            // returned only if none of them is supported.
            DepthFormat[] depthFormats = { DepthFormat.D24S8, DepthFormat.D24SingleS8, DepthFormat.D15S1, DepthFormat.D24X8, DepthFormat.D32 };
            foreach (DepthFormat depth in depthFormats)
            {
                if (Manager.CheckDeviceFormat(0, DeviceType.Hardware, colBufForm, Usage.DepthStencil, ResourceType.Surface, depth))
                    return depth;
            }


            return DepthFormat.Unknown;
        }


        /// <summary>
        /// Renders the scene.
        /// </summary>
        public void render(float deltaTime)
        {
            // A null device means dispose has already run, and the program is ended.
            if (device == null)
                Helper.errorExit("device==null in render()");

            startFrame();
            // Only this call is timed. timeCurrent is the value last set by syncToTime, and
            // deltaTime is passed through unchanged.
            tb.render(timeCurrent, deltaTime);
            endFrame();
        }


        /// <summary>
        /// Returns the current fps (averaged over the last 10 frames)
        /// </summary>
        public double getFPS() { return fpsCurrent; }


        /// <summary>
        /// Display statistics
        /// </summary>
        public void showStatistics()
        {
            // Example: a timeDelta of 0.0166 s and an fpsCurrent of 60.2 produce "16.6ms (60fps)".
            font.DrawText(null, "" + (timeDelta * 1000).ToString("F1") + "ms (" + fpsCurrent.ToString("F0") + "fps)", new System.Drawing.Point(0, 0), System.Drawing.Color.White);
        }

        private void startFrame()
        {
            frameWatch.Reset();
            frameWatch.Start();
        }
        private void endFrame()
        {
            frameWatch.Stop();

            // Converts milliseconds to seconds before adding them to the running total.
            timeDeltaSum += frameWatch.Elapsed.TotalMilliseconds / 1000;
            fpsSumCounter++;
            if (fpsSumCounter == 10)
            {
                // Example: ten frames totalling 0.2 s give fpsCurrent = 50 and timeDelta = 0.02 s.
                // Both values stay the same until the next group of ten frames.
                fpsCurrent = 10 / timeDeltaSum;
                timeDelta = timeDeltaSum / 10;
                fpsSumCounter = 0;
                timeDeltaSum = 0;
            }
        }

        /// <summary>
        /// Sets the shared time that render passes to the track bar.
        /// </summary>
        public void syncToTime(float inTime)
        {
            timeCurrent = inTime;
        }


        /// <summary>
        /// Disposes all DirectX resources.
        /// </summary>
        public void dispose()
        {
            // The font is freed before the device it was created on. Setting device to null makes
            // a later render call end the program.
            font.Dispose();
            device.Dispose();
            device = null;
        }


    };




}
