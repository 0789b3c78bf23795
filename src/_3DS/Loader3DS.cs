/*
 * Parses a 3DS scene file into a Scene3D as a flat stream of chunks: parseChunk reads one six-byte
 * header, then consumes the payload of a known chunk, reads nothing more for container chunks so
 * their children are parsed next, or seeks past a chunk it does not handle. Meshes, lights,
 * cameras and materials are assembled in the temp fields and handed to the scene by
 * addWaitingNodes whenever a new object, material or keyframer section starts, and once more at
 * end of file. Keyframer chunks then find those objects by name, link parents and add keys whose
 * frame numbers are mapped into 0..1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace DemoEditor._3DS {
    class Loader3DS {
                            
        /// <summary>
        /// Scene that receives finished objects and answers the by-name lookups for materials,
        /// meshes, cameras and lights.
        /// </summary>
        private Scene3D owner;
        
        /// <summary>
        /// The object being assembled from the current chunks; each of these four slots is null
        /// when nothing of its kind is pending.
        /// </summary>
        private MyLight tempLight;
        private MyMesh tempMesh;
        private Camera tempCamera;
        private MyMaterial tempMaterial;
        private Matrix tempMatrix;
        /// <summary>
        /// Name read by the latest NamedObject, MaterialName or NodeHeader chunk; the object chunks
        /// that follow a NamedObject take their name from it.
        /// </summary>
        private string lastName;
        /// <summary>
        /// Set by a map container chunk so the MaterialMapFileName inside it knows which material
        /// slot gets the texture.
        /// </summary>
        private string lastMapType;
        /// <summary>
        /// Kind of keyframer node being read; it picks the lookup in NodeHeader and decides where
        /// position, FOV and roll keys go.
        /// </summary>
        private ChunkID lastNodeTag;
        /// <summary>
        /// Scene node the current keyframer tracks apply to; null when the header name matched
        /// nothing, in which case keys are read and dropped.
        /// </summary>
        private Node animationTarget;
        private Node lastParsedNode;
        /// <summary>
        /// Maps a hierarchy value from NodeHeader to the node that later headers with the same
        /// value are parented to.
        /// </summary>
        private Dictionary<int, Node> hierarchyDict = new Dictionary<int, Node>();
        /// <summary>
        /// Starts at -1 so the first header with a value of 0 or more counts as a step down and
        /// takes the previous node as parent.
        /// </summary>
        private int lastHierarchyLevel = -1;
        private string loadedFileName = "";

        /// <summary>
        /// Frame range used by getFloatForFrame; until a FrameInformation chunk arrives it is 0 to
        /// 100.
        /// </summary>
        private long minFrame;
        private long maxFrame = 100;


        public Loader3DS(Scene3D scene) {
            owner = scene;
        }

        /// <summary>
        /// Runs the chunk loop over the whole file; the EndOfStreamException that ends it is the
        /// normal exit, so only then is the last pending object flushed and the file name recorded.
        /// </summary>
        public void load(string fileName) {
                        
            Stream stream = null;
            BinaryReader reader = null;
            
            // try to open file
            try {
                // A failure to open is reported through Helper.errorExit with the file name.
                stream = FileSystem.getStreamForFilename(fileName);
                reader = new BinaryReader(stream);
            } catch (Exception) {
                Helper.errorExit("File " + fileName + " not found");
            }
            
            // parsing file chunk by chunk
            try {
                while (true) {
                    parseChunk(reader);
                }
            } catch (EndOfStreamException) {
                // A file with no keyframer section still holds its last object here.
                addWaitingNodes();
                reader.Close();
                this.loadedFileName = fileName;
            }                        
        }

        /// <summary>
        /// Does nothing until a load has completed; otherwise resets the scene before parsing the
        /// same file again.
        /// </summary>
        public void reload() {
            if (this.loadedFileName == "") {
                return;
            } else {
                owner.resetAll();
                this.load(this.loadedFileName);
            }
        }

        /// <summary>
        /// Maps a frame number into normalized animation time: with frames 0 to 100, frame 25 gives
        /// 0.25, and with frames 10 to 50, frame 30 gives 0.5.
        /// </summary>
        private float getFloatForFrame(long frameNumber) {
            return (frameNumber - minFrame) / (float)(maxFrame - minFrame);
        }

        #region primitive data types
        
        private byte readByte(BinaryReader r) {
            return r.ReadByte();
        }

        private short readShort(BinaryReader r) {
            return r.ReadInt16();
        }

        private ushort readUShort(BinaryReader r) {
            return r.ReadUInt16();
        }

        /// <summary>
        /// Reads a signed 32-bit value, widened to long.
        /// </summary>
        private long readInt(BinaryReader r) {
            return r.ReadInt32();
        }

        private uint readUInt(BinaryReader r) {
            return r.ReadUInt32();
        }

        private float readFloat(BinaryReader r) {
            return r.ReadSingle();
        }
        
        #endregion

        #region file data types

        private Vector2 readVector2(BinaryReader r) {
            return new Vector2(readFloat(r), readFloat(r));
        }

        private Vector3 readVector3(BinaryReader r) {
            return new Vector3(readFloat(r), readFloat(r), readFloat(r));
        }

        /// <summary>
        /// File order x, y, z becomes x, z, y: a stored (1, 2, 3) comes back as (1, 3, 2).
        /// </summary>
        private Vector3 read3DSVector3(BinaryReader r) {
            float x = readFloat(r);
            float y = readFloat(r);
            float z = readFloat(r);

            // conversion from 3ds to DirectX
            return new Vector3(x, z, y);
        }

        private Vector4 readFakeVector4(BinaryReader r) {
            // note that A is always 1 because this method is for color only
            return new Vector4(readFloat(r), readFloat(r), readFloat(r), 1f);
        }

        /// <summary>
        /// Reads twelve floats row by row, three axis rows then the translation row, and fills the
        /// fourth column with 0, 0, 0, 1 to complete an affine Direct3D matrix.
        /// </summary>
        private Matrix readMatrix(BinaryReader r) {
            return new Matrix {
                M11 = readFloat(r), M12 = readFloat(r), M13 = readFloat(r), M14 = 0f,
                M21 = readFloat(r), M22 = readFloat(r), M23 = readFloat(r), M24 = 0f,
                M31 = readFloat(r), M32 = readFloat(r), M33 = readFloat(r), M34 = 0f,
                M41 = readFloat(r), M42 = readFloat(r), M43 = readFloat(r), M44 = 1f
            };
        }

        #endregion

        /// <summary>
        /// A color is its own sub-chunk, so its header is read first. Float components 0..1 are
        /// scaled and truncated to 0..255 (0.5 becomes 127); byte components pass through. C#
        /// evaluates arguments left to right, so the reads come out in red, green, blue order.
        /// </summary>
        private Color readColor(BinaryReader r) {
            ChunkID c = readChunk(r);
            switch (c) {
                case ChunkID.FloatRGB:
                    return Color.FromArgb((int)(readFloat(r) * 255), 
                        (int)(readFloat(r) * 255), (int)(readFloat(r) * 255));
                case ChunkID.ByteRGB:
                    return Color.FromArgb((int)readByte(r), (int)readByte(r), (int)readByte(r));
                default:
                    Helper.errorExit("Unknown color chunk " +
                        string.Format("{0:X4}", (ushort)c) + " found");
                    return Color.Black;
            }
        }

        /// <summary>
        /// Also a sub-chunk: the float form is returned as is, the integer form is divided by 100,
        /// so 75 becomes 0.75.
        /// </summary>
        private float readPercentage(BinaryReader r) {
            ChunkID c = readChunk(r);
            switch (c) {
                case ChunkID.FloatPercentage:
                    return readFloat(r);
                case ChunkID.IntPercentage:
                    return readShort(r) / 100f;
                default:
                    Helper.errorExit("Unknown percentage chunk " +
                        string.Format("{0:X4}", (ushort)c) + " found");
                    return 0f;
            }
        }

        /// <summary>
        /// Reads characters until a NUL, e.g. B, o, x, NUL gives count 4 and the string Box. Only
        /// 254 characters plus the terminator fit in the buffer; a longer name throws
        /// IndexOutOfRangeException.
        /// </summary>
        private string readString(BinaryReader r) {
            char[] chars = new char[255]; // standard allows a max of 255 chars in a string
            int count = 0;

            do {
                chars[count++] = r.ReadChar();
            } while (chars[count-1] != (char)0); // the last character should be a null
            if(count > 1) { // if not empty name, then return
                return new string(chars).Substring(0, count-1);
            } else { // if empty name, then return null
                return null;
            }
        }
        
        #region chunk-related
        /// <summary>
        /// The length covers the whole chunk from its first byte, header included, which is why the
        /// default case seeks to chunkStart + chunkLength.
        /// </summary>
        private ChunkID readChunk(BinaryReader r, ref uint chunkLength) {
            ChunkID id = (ChunkID)readUShort(r);
            chunkLength = readUInt(r);
            return id;
        }

        /// <summary>
        /// Used for nested color and percentage chunks, whose payload size follows from the id, so
        /// the length is discarded.
        /// </summary>
        private ChunkID readChunk(BinaryReader r) {
            ChunkID id = (ChunkID)readUShort(r);
            readUInt(r);
            return id;
        }

        #endregion

        /// <summary>
        /// Hands each pending object to the scene and clears its slot, so a second call adds
        /// nothing; the mesh's commitToDX runs before it is added. This must happen before a later
        /// object overwrites a slot and before keyframer lookups by name.
        /// </summary>
        private void addWaitingNodes() {
           if (tempMesh != null) {
                tempMesh.commitToDX();
                owner.Meshes.Add(tempMesh);
                tempMesh = null;
            } if (tempLight != null) {
                owner.Lights.Add(tempLight);
                tempLight = null;
            } if (tempCamera != null) {
                owner.Cameras.Add(tempCamera);
                tempCamera = null;
            } if (tempMaterial != null) {
                owner.Materials.Add(tempMaterial);
                tempMaterial = null;
            }
        }

        private void parseChunk(BinaryReader r) {

            // needed
            ushort numVerts, numFaces, numKeys, i;
            short keyFrame;
            uint chunkLength = 0;
            // Recorded before the header so the default case can skip the chunk by absolute
            // position.
            long chunkStart = r.BaseStream.Position;
            ChunkID id  = readChunk(r, ref chunkLength);
            Vector3 scrapV3;
            float scrapFloat;           
            MyMaterial meshMaterial;
            MyTexture tempTexture;
                                    
            int hierarchyLevel;
            
            switch (id) {
                #region known but uninteresting chunks
                case ChunkID.Version:               // v version of the .3DS file format
                    readUInt(r);                   // note: if 3 or lower, then no edit window chunk
                    break;
                case ChunkID.MasterScale:           // v master scale factor
                    readFloat(r);
                    break;
                case ChunkID.NamedObject:           // ok object's name -> MyMeshes
                    // The previous object is flushed before lastName is replaced, since the type
                    // chunks that follow build the next object under this name.
                    addWaitingNodes();
                    lastName = readString(r);       // read the name for later assignment 
                    break;
                case ChunkID.ObjectTriMesh:         // ok object type is triangular mesh
                    tempMesh = new MyMesh(lastName, owner);
                    tempMesh.Device = owner.Device;
                    break;
                case ChunkID.ObjectLight:           // ok object is a light
                    // Arguments are read in order: position, then a nested color chunk.
                    tempLight = new MyLight(lastName, read3DSVector3(r), readColor(r), owner);
                    tempLight.Device = owner.Device;
                    break;
                case ChunkID.ObjectCamera:          // ok object is a camera
                    // The payload is position, target, roll and field of view, matching the
                    // constructor's rot-before-fov order.
                    tempCamera = new Camera(lastName, read3DSVector3(r), read3DSVector3(r), readFloat(r), readFloat(r), owner);
                    tempCamera.Device = owner.Device;
                    break;
                case ChunkID.TriMeshVertices:	    // ok vertices part of mesh
                    numVerts = readUShort(r);
                    for (i = 0; i < numVerts; i++) {
                        tempMesh.addVert(read3DSVector3(r));
                    }
                    break;
                case ChunkID.TriMeshFaces:	        // ok mesh is composed of faces
                    numFaces = readUShort(r);
                    for (i = 0; i < numFaces; i++) {
                        // Each face is three vertex indices followed by a flags short that is
                        // skipped.
                        tempMesh.addFace(readShort(r), readShort(r), readShort(r));
                        readShort(r);
                    }
                    break;
                case ChunkID.TriMeshMaterial:       // ok mesh uses material
                    // The name is looked up among materials already flushed to the scene. Only one
                    // material per mesh is kept: if it covers fewer faces than the mesh has,
                    // loading stops with an error, and the listed face indices are skipped.
                    meshMaterial = owner.getMaterialByName(readString(r));
                    numFaces = readUShort(r);
                    if (numFaces < tempMesh.getFaceCount()) {
                        Helper.errorExit("Multiple materials per mesh are not supported");
                    }
                    for (i = 0; i < numFaces; i++) {
                        readShort(r);
                    }
                    tempMesh.Material = meshMaterial;
                    break;
                case ChunkID.TriMeshTextureVertices:// ok mesh is texture mapped
                    numVerts = readUShort(r);
                    for (i = 0; i < numVerts; i++) {
                        // V is negated, so a stored 0.25 becomes -0.25; the loop index is the
                        // vertex index.
                        tempMesh.setVertTexel(i, new Vector2(readFloat(r), -readFloat(r)));
                    }
                    break;
                case ChunkID.TriMeshSmooothingGroups:
                    // One 32-bit group mask per face, counted from the faces already read, so the
                    // face list must come before this chunk.
                    for (i = 0; i < tempMesh.getFaceCount(); i++)
                    {
						tempMesh.setFaceSmoothGroup(i, readInt(r));
                    }
                    break;
                case ChunkID.TriMeshTransformMatrix:// ok local transformation matrix
                    tempMatrix = readMatrix(r);
                    // After inversion, rows 2 and 3 and then columns 2 and 3 are exchanged; that
                    // is the Y/Z swap of read3DSVector3 applied on both sides of the matrix,
                    // keeping it consistent with the swapped vertices.
                    tempMatrix.Invert();
                    scrapFloat = tempMatrix.M21;
                    tempMatrix.M21 = tempMatrix.M31;
                    tempMatrix.M31 = scrapFloat;
                    scrapFloat = tempMatrix.M22;
                    tempMatrix.M22 = tempMatrix.M32;
                    tempMatrix.M32 = scrapFloat;
                    scrapFloat = tempMatrix.M23;
                    tempMatrix.M23 = tempMatrix.M33;
                    tempMatrix.M33 = scrapFloat;
                    scrapFloat = tempMatrix.M24;
                    tempMatrix.M24 = tempMatrix.M34;
                    tempMatrix.M34 = scrapFloat;
                    scrapFloat = tempMatrix.M12;
                    tempMatrix.M12 = tempMatrix.M13;
                    tempMatrix.M13 = scrapFloat;
                    scrapFloat = tempMatrix.M22;
                    tempMatrix.M22 = tempMatrix.M23;
                    tempMatrix.M23 = scrapFloat;
                    scrapFloat = tempMatrix.M32;
                    tempMatrix.M32 = tempMatrix.M33;
                    tempMatrix.M33 = scrapFloat;
                    scrapFloat = tempMatrix.M42;
                    tempMatrix.M42 = tempMatrix.M43;
                    tempMatrix.M43 = scrapFloat;
                    tempMesh.Transformation = tempMatrix;
                    break;
                case ChunkID.LightInnerRange:       // ok light's inner range
                    tempLight.Falloff = readFloat(r);
                    break;
                case ChunkID.LightOuterRange:       // ok light's outer range
                    tempLight.Range = readFloat(r);
                    break;
                case ChunkID.LightMultiplier:		// ok multiple of the light's intensity
					tempLight.Multiplier = readFloat(r);
					break;
				case ChunkID.SpotLight:				// light is a spotlight
					tempLight.Target = read3DSVector3(r);
					tempLight.Inner = readFloat(r);
					tempLight.Outer = readFloat(r);
					tempLight.IsSpotlight = true;
					break;
                case ChunkID.CameraRange:           // ok camera's ranges
                    // Near is clamped to at least 0.1 by the Camera setter.
                    tempCamera.Near = readFloat(r);
                    tempCamera.Far = readFloat(r);
                    break;
                case ChunkID.MaterialName:          // ok material's name -> Material
                    lastName = readString(r);
                    // A new material is created here; the one before it was flushed by the
                    // Material chunk that opens this block.
                    tempMaterial = new MyMaterial(lastName);
                    break;
                case ChunkID.MaterialAmbient:       // ok material's might be ignored in the future
                    tempMaterial.Ambient = readColor(r);
                    break;
                case ChunkID.MaterialDiffuse:       // ok material's might be overwritten by scene lights
                    tempMaterial.Diffuse = readColor(r);
                    break;
                case ChunkID.MaterialSpecular:      // ok material's specular color
                    tempMaterial.Specular = readColor(r);
                    break;
                case ChunkID.MaterialGlossiness:    // ok material's glossiness
                    tempMaterial.Glossiness = readPercentage(r);
                    break;
                case ChunkID.MaterialShininess:     // ok material's specular intensity
                    tempMaterial.Shininess = readPercentage(r);
                    break;
                case ChunkID.MaterialTransparency:  // ok material's transparency (remember DX it's opacity)
                    // Stored as transparency, kept as opacity: 0.25 transparency gives 0.75
                    // opacity.
                    tempMaterial.Opacity = 1f - readPercentage(r);
                    break;
                #endregion                
                #region +(core functionality)
                // core functionality
                case ChunkID.M3DMagic:              // container, read its sub-chunks
                case ChunkID.ShadowMapSize:         // not used
                case ChunkID.AmbientLight:          // not used
                case ChunkID.ModelerData:           // not used
                case ChunkID.LightOff:              // not used
                    break;
                case ChunkID.BitmapBackground:      // not used
                case ChunkID.UseBitmapBackground:
                case ChunkID.SolidBackgroundColor:
                case ChunkID.UseSolidBackgroundColor:
                    break;
                case ChunkID.Material:              // ok start of a new material
                    // Flushes the previous material, and any pending object, before the new
                    // material's chunks arrive.
                    addWaitingNodes();
                    break;
                case ChunkID.MaterialTwoSided:      // ok sets the FACE_TYPE of the mesh
                    tempMaterial.TwoSided = true;
                    break;
                case ChunkID.MaterialFaceMap:
                    tempMaterial.EnvMapped = true;  // ok sets the FACE_TYPE of the mesh
                    break;
                case ChunkID.MaterialTexMap:        // ok material is texture mapped    
                    // Only these three map kinds are recorded; other map containers fall to the
                    // default case, which skips them whole along with their file name chunk.
                    lastMapType = "texture";
                    break;
                case ChunkID.MaterialReflectionMap: // ok material is environment mapped
                    lastMapType = "reflection";
                    break;
                case ChunkID.MaterialBumpMap:       // ok material is bump mapped
                    lastMapType = "bumpmap";
                    break;
                case ChunkID.MaterialMapFileName:   // ok load the next three stages
                    string mapFileName = readString(r);
                    // The texture is fetched by file name even when lastMapType matches no case,
                    // and then no slot changes.
                    tempTexture = Helper.textureManager.getTextureByName(mapFileName);
                    switch (lastMapType) {
                        case "texture":
                            tempMaterial.Texture0 = tempTexture;
                            break;
                        case "reflection":
                            tempMaterial.ReflectionMap = tempTexture;
                            break;
                        case "bumpmap":
                            tempMaterial.BumpMap = tempTexture;
                            break;
                    }
                    break;
                case ChunkID.MaterialBumpPercent:
                    readShort(r);
                    break;
                #endregion
                #region +(animation)
                case ChunkID.KeyframerData:         // ok start animation data
                    // Flushes the last object so the node headers below can find it by name.
                    addWaitingNodes();
                    break;
                                
                case ChunkID.ObjectNodeTag:
                case ChunkID.CameraNodeTag:
                case ChunkID.TargetNodeTag:
                case ChunkID.LightNodeTag:
                case ChunkID.LightTargetNodeTag:
                case ChunkID.SpotlightNodeTag:
                   // Only the tag is remembered; the header, pivot and tracks parsed next read it.
                   lastNodeTag = id;
                   break;
                case ChunkID.NodeID:
                    readShort(r);
                    break;
                case ChunkID.NodeHeader:
                    lastName = readString(r);
                    // Target tags resolve to the camera or light itself, so their position keys
                    // later go to its TargetAnimation rather than its own position.
                    switch (lastNodeTag) {
                        case ChunkID.ObjectNodeTag:
                            animationTarget = owner.getMeshByName(lastName);
                            break;
                        case ChunkID.CameraNodeTag:
                            animationTarget = owner.getCameraByName(lastName);
                            break;
                        case ChunkID.TargetNodeTag:
                            animationTarget = owner.getCameraByName(lastName);
                            break;
                        case ChunkID.LightNodeTag:
                            animationTarget = owner.getLightByName(lastName);
                            break;
                        case ChunkID.LightTargetNodeTag:
                            animationTarget = owner.getLightByName(lastName);
                            break;
                        case ChunkID.SpotlightNodeTag:
                            animationTarget = owner.getLightByName(lastName);
                            break;
                    }
                    readShort(r);
                    readShort(r);
                    hierarchyLevel = readShort(r);
                    // A value of -1 means no parent. A value larger than the last one parents the
                    // node to the previous node and records that node under the value; otherwise
                    // the parent is whatever was recorded for it. Tracing A at -1, B at 0, C at 0:
                    // B gets A and dict[0] becomes A, then C gets dict[0], also A. A value not yet
                    // recorded throws KeyNotFoundException.
                    if (hierarchyLevel > -1) {
                        if (hierarchyLevel > lastHierarchyLevel) {
                            if(animationTarget != null) {
                                animationTarget.Parent = lastParsedNode;
                            }
                            hierarchyDict[hierarchyLevel] = lastParsedNode;
                        } else if (animationTarget != null) {
                            animationTarget.Parent = hierarchyDict[hierarchyLevel];
                        }
                    }
                    lastHierarchyLevel = hierarchyLevel;
                    // An unmatched name makes this null, so a following child would get a null
                    // parent.
                    lastParsedNode = animationTarget;
                    break;
                case ChunkID.NodePivot:
                    // The vector is consumed either way to keep the stream aligned.
                    if(animationTarget != null) {
                        animationTarget.Pivot = read3DSVector3(r);
                    } else {
                        read3DSVector3(r);
                    }
                    break;
                case ChunkID.FrameInformation:
                    // Keys read before this chunk were already mapped with the previous range.
                    minFrame = readInt(r);
                    maxFrame = readInt(r);
                    break;
                case ChunkID.PositionTrack:
                    // Track header: the ten bytes before the key count and the short after it are
                    // skipped; each key then starts with its frame number and a skipped 32-bit
                    // field.
                    readShort(r);
                    readUInt(r);
                    readUInt(r);
                    numKeys = readUShort(r);
                    readShort(r);
                    for(i=0;i<numKeys;i++) {
                        keyFrame = readShort(r);
                        readUInt(r);
                        scrapV3 = read3DSVector3(r);
                        if (animationTarget != null) {
                            // Position keys go to the target animation under a target tag.
                            // Otherwise a single key is assigned through Position, whose setter
                            // also sets hasCustomPosition, so that node's position animation is
                            // not evaluated until resetCustomAnimation.
                            switch (lastNodeTag) {
                                case ChunkID.TargetNodeTag:
                                    ((Camera)animationTarget).TargetAnimation.addKey(getFloatForFrame(keyFrame), scrapV3);
                                    break;
                                case ChunkID.LightTargetNodeTag:
                                    ((MyLight)animationTarget).TargetAnimation.addKey(getFloatForFrame(keyFrame), scrapV3);
                                    break;
                                default:
                                    if(numKeys > 1) { // animation with just one key is stupid
                                        animationTarget.PositionAnimation.addKey(getFloatForFrame(keyFrame), scrapV3);
                                    } else {
                                        animationTarget.Position = scrapV3;
                                    }
                                    break;
                            }
                        }
                    }
                    break;
                case ChunkID.RotationTrack:
                    readShort(r);
                    readUInt(r);
                    readUInt(r);
                    numKeys = readUShort(r);
                    readShort(r);
                    for (i = 0; i < numKeys; i++) {
                        keyFrame = readShort(r);
                        readUInt(r);
                        // Each rotation key is an angle followed by an axis, the axis with Y and Z
                        // swapped.
                        scrapFloat = readFloat(r);
                        scrapV3 = read3DSVector3(r);
                        if (animationTarget != null) {
                            animationTarget.RotationAnimation.addKey(getFloatForFrame(keyFrame), scrapV3, scrapFloat);
                        }
                    }
                    break;
                case ChunkID.ScaleTrack:
                    readShort(r);
                    readUInt(r);
                    readUInt(r);
                    numKeys = readUShort(r);
                    readShort(r);
                    for (i = 0; i < numKeys; i++) {
                        keyFrame = readShort(r);
                        readUInt(r);
                        scrapV3 = read3DSVector3(r);
                        if (animationTarget != null) {
                            animationTarget.ScaleAnimation.addKey(getFloatForFrame(keyFrame), scrapV3);
                        }
                    }
                    break;
                case ChunkID.FOVTrack:
                    readShort(r);
                    readUInt(r);
                    readUInt(r);
                    numKeys = readUShort(r);
                    readShort(r);
                    for (i = 0; i < numKeys; i++) {
                        keyFrame = readShort(r);
                        readUInt(r);
                        scrapFloat = readFloat(r);
                        // Keys are read for every node but kept only under a camera tag.
                        if (animationTarget != null && lastNodeTag == ChunkID.CameraNodeTag) {
                            ((Camera)animationTarget).FOVAnimation.addKey(getFloatForFrame(keyFrame), scrapFloat);
                        }
                    }
                    break;
                case ChunkID.RollTrack:
                    readShort(r);
                    readUInt(r);
                    readUInt(r);
                    numKeys = readUShort(r);
                    readShort(r);
                    for (i = 0; i < numKeys; i++)
                    {
                        keyFrame = readShort(r);
                        readUInt(r);
                        scrapFloat = readFloat(r);
                        // Same rule as FOV: roll keys land only on a camera's RotAnimation.
                        if(animationTarget != null && lastNodeTag == ChunkID.CameraNodeTag) {
                            ((Camera)animationTarget).RotAnimation.addKey(getFloatForFrame(keyFrame), scrapFloat);
                        }
                    }
                    break;
                #endregion
                default:
                    // Skips the whole chunk, sub-chunks included: a chunk at offset 100 with
                    // length 50 leaves the stream at 150.
                    r.BaseStream.Position = chunkStart + chunkLength;
                    break;
            }
        }
    }
}
