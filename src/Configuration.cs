/*
 * Holds the editor's layout sizes, fonts and tolerances as static properties, with one adjustable
 * vertical zoom. Track, part, function and parameter heights and the snap distance are stored
 * unzoomed and multiplied by yZoomFactor on every read, so changing the zoom rescales them at
 * once. Font sizes, the position bar height and the epsilons are returned unscaled. Three helpers
 * give a brush for a fill color and a brush or pen for readable text on it.
 */
using System;
using System.Drawing;

namespace DemoEditor
{
    class Configuration
    {
        /// <summary>
        /// Base sizes before zoom; at the default zoom of 2 the track height reads as 17 × 2 = 34.
        /// </summary>
        private static float ptrackHeight = 17;
        private static float ppartHeight = 13;
        private static float ppartTopSpace = 2;
        private static float pfontHeightPart = 11;
        private static float pfontHeightFunction = 10;
        private static float pfontHeightParameter = 9;
        private static float pfontHeightNumber = 9;
        private static float pfunctionHeight = 11;
        private static float pparameterHeight = 10;
        private static float pparameterSplineHeight = 40;
        private static float pparameterTextureHeight = 32;
        private static float psnapPixel = 5;
        private static float pheightPositionBar = 8;
        private static float pfontTimeMark= 9;
        private static int pclickEpsilon = 3;
        private static double pepsilonSound = 0.1;
        private static float premovePointEpsilon = 10;
        private static String pfontName = "BitStream Vera Sans";
        private static float pyZoomFactor = 2;

        public static float trackHeight { get { return ptrackHeight * yZoomFactor; }
        }
        public static float partHeight { get { return ppartHeight * yZoomFactor; }
        }
        public static float partTopSpace { get { return ppartTopSpace * yZoomFactor; }
        }
        public static float  fontHeightPart { get { return pfontHeightPart; }
        }
        public static float  fontHeightFunction { get { return pfontHeightFunction; }
        }
        public static float  fontHeightParameter { get { return pfontHeightParameter; }
        }
        public static float  fontHeightNumber { get { return pfontHeightNumber; }
        }
        public static float  fontTimeMark { get { return pfontTimeMark; }
        }
        public static float  functionHeight { get { return pfunctionHeight * yZoomFactor; }
        }
        public static float  parameterHeight { get { return pparameterHeight * yZoomFactor; }
        }
        public static float  parameterSplineHeight { get { return pparameterSplineHeight * yZoomFactor; }
        }
        public static float  parameterTextureHeight { get { return pparameterTextureHeight * yZoomFactor; }
        }
        public static float  yZoomFactor { get { return pyZoomFactor; }
                                           // Zero or negative values are ignored, so every scaled
                                           // height stays positive.
                                           set { if (value > 0) pyZoomFactor = value; } 
        }
        public static float  snapPixel { get { return psnapPixel * yZoomFactor; }
        }
        public static float  heightPositionBar { get { return pheightPositionBar; }
        }
        public static String fontName { get { return pfontName; }
        }
        public static int clickEpsilon { get { return pclickEpsilon; }
        }
        public static double epsilonSound { get { return pepsilonSound; } }
        public static float  removePointEpsilon { get { return premovePointEpsilon; } }

        
        /// <summary>
        /// A new SolidBrush is created on each call.
        /// </summary>
        public static Brush getBrushForColor(Color c) { return new SolidBrush(c); }
        /// <summary>
        /// Picks black text on light fills and white on dark ones: RGB (200, 200, 10) sums to 410,
        /// above 400, giving black; (100, 150, 120) sums to 370, giving white.
        /// </summary>
        public static Brush getTextBrushForColor(Color c) { if (c.R + c.G + c.B > 400) return Brushes.Black; else return Brushes.White; }
        /// <summary>
        /// Returns a new 1-pixel pen built from the same black-or-white choice.
        /// </summary>
        public static Pen getTextPenForColor(Color c) { return new Pen(getTextBrushForColor(c), 1); }
    }
}
