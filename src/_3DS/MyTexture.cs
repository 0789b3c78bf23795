/*
 * Wraps a Direct3D texture with a reference count and, for render targets, a RenderToSurface
 * helper plus the texture's top surface. Callers set size and flags through the properties first,
 * then call init, which builds the render-target objects on Helper.textureManager.Device; for a
 * plain texture init creates nothing, so the texture comes through the Texture property. The count
 * never drops below zero, and isDisposable reports when it reaches zero.
 */
using System;
using Microsoft.DirectX.Direct3D;

namespace DemoEditor._3DS {
    public class MyTexture {

        private String name = "";
        private Texture texture;
        private bool isRTS;
        private int width;
        private int height;
        private int referenceCount = 0;
        private bool isFloatingPoint;

        // own viewport (for RTT)
        private int viewPortWidth;
        private int viewPortHeight;

        public String Name {
            get { return name; }
            set { name = value; }
        }

        public Texture Texture {
            get { return texture; }
            set { texture = value; }
        }

        public bool IsRTS {
            get { return isRTS; }
            set { isRTS = value; }
        }

        public int Width {
            get { return width; }
            set { width = value; }
        }

        public int Height {
            get { return height; }
            set { height = value; }
        }

        public bool IsFloatingPoint {
            get { return isFloatingPoint; }
            set { isFloatingPoint = value; }
        }

        public RenderToSurface RTS {
            get { return rts; }
        }

        public Surface RenderSurface {
            get { return renderSurface; }
        }

        public int ViewPortWidth {
            get { return viewPortWidth; }
            set { viewPortWidth = value; }
        }

        public int ViewPortHeight {
            get { return viewPortHeight; }
            set { viewPortHeight = value; }
        }

        private RenderToSurface rts = null;
        private Surface renderSurface = null;

        /// <summary>
        /// rts and renderSurface are created together in init, so a non-null rts means both need
        /// disposing.
        /// </summary>
        ~MyTexture() {
            if (rts != null) {
                rts.Dispose();
                renderSurface.Dispose();
                rts = null;
            }
        }

        public int incRefCount() {
            this.referenceCount++;
            return this.referenceCount;
        }

        /// <summary>
        /// Clamped at zero: decrementing an unreferenced texture returns 0 rather than -1.
        /// </summary>
        public int decRefCount() {
            this.referenceCount--;
            if (this.referenceCount < 0) {
                this.referenceCount = 0;
            }
            return this.referenceCount;
        }

        public bool isDisposable() {
            return this.referenceCount == 0;
        }

        public int getRefCount() {
            return this.referenceCount;
        }

        public void init() {
            if (isRTS) {
                // Floating-point targets use two 32-bit float channels, others 8-bit ARGB; both
                // get a 16-bit depth buffer through the RenderToSurface.
                if (isFloatingPoint) {
                    // D3DFMT_G32R32F = 115
                    // DepthFormat: 80 == D16
                    rts = new RenderToSurface(Helper.textureManager.Device, width, height, Microsoft.DirectX.Direct3D.Format.G32R32F, true, DepthFormat.D16);
                    // Render-target textures must live in the default pool; a single mip level
                    // makes level 0 the only surface, which becomes the render surface.
                    texture = new Texture(Helper.textureManager.Device, width, height, 1, Usage.RenderTarget, Microsoft.DirectX.Direct3D.Format.G32R32F, Pool.Default);
                } else {
                    // D3DFMT_A8R8G8B8 = 21
                    // DepthFormat: 80 == D16
                    rts = new RenderToSurface(Helper.textureManager.Device, width, height, Microsoft.DirectX.Direct3D.Format.A8R8G8B8, true, DepthFormat.D16);
                    texture = new Texture(Helper.textureManager.Device, width, height, 1, Usage.RenderTarget, Microsoft.DirectX.Direct3D.Format.A8R8G8B8, Pool.Default);
                }
                if (rts == null) {
                    Helper.errorExit("Required render target format not supported");
                }
                renderSurface = Texture.GetSurfaceLevel(0);
            }
        }
    }
}
