using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Project decal from the camera location.
/// </summary>

namespace VirtualGreenPlanner
{
    /// <summary>
    /// Paints terrain texture layers from a top-down render: for each terrain an orthographic
    /// camera is centred above it and rendered into a texture the size of the terrain's alphamap.
    /// Each pixel's red channel then picks the single layer that gets full weight at that cell.
    /// Runs start through Project or by setting startNow and proceed as a coroutine that waits one
    /// frame per terrain. The first run configures the camera and uses the serialized list; later
    /// runs reuse that setup and take terrains from the MainController on this GameObject.
    /// </summary>
    public class TerrainAlphaMapProjector : MonoBehaviour
    {
        private MainController _planningScript;
        
        [SerializeField] private Camera _terrainCamera;
        [SerializeField] private List<GameObject> _paintableTerrains = new List<GameObject>();
        public float cameraHeight = 500f;
        private bool _firstRun = true;

        /// <summary>
        /// Inspector trigger: Update clears it and starts one projection, so it fires once per set.
        /// </summary>
        public bool startNow;
        private int _numberOfAlphaChannels;
        public LayerMask LayersToBeRendered;

        void Start()
        {
            _planningScript = GetComponent<MainController>();
        }

        private void Update()
        {
            if (startNow)
            {
                startNow = false;
                StartCoroutine(SetCamera());
            }
        }

        public void Project()
        {
            StartCoroutine(SetCamera());
        }

        IEnumerator SetCamera()
        {
            // Camera settings are applied only here and persist for every later run.
            if (_firstRun) // if at startup, use editor serialized values
            {
                _terrainCamera.enabled = true;
                _terrainCamera.orthographic = true;
                _terrainCamera.farClipPlane = 2000;
                _terrainCamera.cullingMask = LayersToBeRendered; 
                _terrainCamera.clearFlags = CameraClearFlags.SolidColor;
                _terrainCamera.backgroundColor = new Color(0, 0, 0); // black = terrain areas need no change

                foreach (GameObject paintedTerrain in _paintableTerrains)
                {
                    Terrain tempTerrain = paintedTerrain.GetComponent<Terrain>(); // get terrain script

                    // Half the terrain width, so the view is the terrain's width tall; a 1000-unit
                    // terrain at the origin gives size 500 and a camera at (500, cameraHeight,
                    // 500) looking straight down.
                    _terrainCamera.orthographicSize = (tempTerrain.terrainData.size.x / 2);
                    _terrainCamera.transform.position = paintedTerrain.transform.position 
                        + new Vector3(tempTerrain.terrainData.size.x / 2, cameraHeight, tempTerrain.terrainData.size.z / 2);
                    _terrainCamera.transform.eulerAngles = new Vector3(90.0f, 0.0f, 0.0f);

                    yield return null; // wait for a frame so the camera can catch up
                    UpdateAlphamap(_terrainCamera, tempTerrain);
                }

                _firstRun = false;
            }
            else
            {
                foreach (GameObject paintedTerrain in _planningScript.paintedTerrains) // otherwise use planned paintable terrains
                {
                    Terrain tempTerrain = paintedTerrain.GetComponent<Terrain>(); 

                    _terrainCamera.orthographicSize = (tempTerrain.terrainData.size.x / 2);
                    _terrainCamera.transform.position = paintedTerrain.transform.position 
                        + new Vector3(tempTerrain.terrainData.size.x / 2, cameraHeight, tempTerrain.terrainData.size.z / 2);
                    _terrainCamera.transform.eulerAngles = new Vector3(90.0f, 0.0f, 0.0f);

                    yield return null; // wait for a frame so the camera can catch up
                    UpdateAlphamap(_terrainCamera, tempTerrain);
                }
            }
            
            // The camera is disabled again after the loop; UpdateAlphamap's explicit Render call
            // does the drawing.
            _terrainCamera.enabled = false;
        }

        /// <summary>
        /// Renders the camera into a fresh texture matching the alphamap size and rebuilds the
        /// whole alphamap from it, one layer per cell.
        /// </summary>
        private void UpdateAlphamap(Camera terrainCamera, Terrain currentTerrain)
        {
            RenderTexture renderTexture = new RenderTexture(currentTerrain.terrainData.alphamapWidth, 
                currentTerrain.terrainData.alphamapHeight, 16, RenderTextureFormat.ARGB32);
            renderTexture.wrapMode = TextureWrapMode.Clamp;
            renderTexture.Create();
            // The previous projection's target is destroyed as it is replaced, so they don't pile up.
            if (terrainCamera.targetTexture != null) Destroy(terrainCamera.targetTexture);
            terrainCamera.targetTexture = renderTexture;
            terrainCamera.forceIntoRenderTexture = true;
            terrainCamera.Render();
            
            _numberOfAlphaChannels = currentTerrain.terrainData.alphamapLayers;
            float[,,] alphaData = new float[currentTerrain.terrainData.alphamapWidth, 
                currentTerrain.terrainData.alphamapHeight, _numberOfAlphaChannels];
            // Copies the render to a CPU-side texture so GetPixel can read it; it is destroyed
            // below once sampled.
            Texture2D replacedPixels = GetRTPixels(renderTexture);
            
            for (int y = 0; y < currentTerrain.terrainData.alphamapHeight; y++)
            {
                for (int x = 0; x < currentTerrain.terrainData.alphamapWidth; x++)
                {
                    float normalizedX = (x * 1.0f) / currentTerrain.terrainData.alphamapWidth;
                    float normalizedY = (y * 1.0f) / currentTerrain.terrainData.alphamapHeight;
                    // The pixel column comes from y and the row from x, so the render is read
                    // transposed relative to the alphaData indices.
                    Color32 thisPixel = replacedPixels.GetPixel((int) (replacedPixels.width * normalizedY),
                        (int) (replacedPixels.height * normalizedX));
                    // Integer division buckets red values: r 0 to 23 gives layer 0, r 50 gives
                    // layer 2.
                    int layerIndex = thisPixel.r / 24; // magic number for conversion
                    // Out-of-range indices fall back to layer 0; each cell ends with one weight of
                    // 1, the rest staying at the array's default 0.
                    if (layerIndex < _numberOfAlphaChannels)
                    {
                        alphaData[x, y, layerIndex] = 1f;
                    }
                    else
                    {
                        alphaData[x, y, 0] = 1f; // shouldn't happen, but just in case
                    }
                }
            }

            renderTexture.Release();
            Destroy(replacedPixels);
            
            // Writes the whole array from the alphamap origin, replacing every existing weight.
            currentTerrain.terrainData.SetAlphamaps(0, 0, alphaData);
        }
        
        /// <summary>
        /// Get pixels from provided RenderTexture
        /// </summary>
        public static Texture2D GetRTPixels(RenderTexture rt)
        {
            // Saves and restores the active render texture so the caller's target is unchanged;
            // the caller owns the returned Texture2D and must destroy it.
            RenderTexture currentActiveRT = RenderTexture.active;
            RenderTexture.active = rt;
            Texture2D tex = new Texture2D(rt.width, rt.height);
            tex.ReadPixels(new Rect(0, 0, tex.width, tex.height), 0, 0);
            RenderTexture.active = currentActiveRT;
            return tex;
        }
    }
}
