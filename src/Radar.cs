/*
 * Runs the mini-map: an orthographic radarCamera follows the player on x and z and turns with the
 * view's yaw, over a map whose texture switches for caves or floors and whose tint follows ambient
 * light. Find, on a repeating timer, collects friend and enemy screen positions that OnGUI draws
 * as icons, Update can draw a route to target from the player's NavMeshAgent or A* path, and
 * LateUpdate points and fades the arrow. Most shared state lives in static LevelStatus and
 * GameStatus fields.
 */
using UnityEngine;
using System.Collections.Generic;
using PathType = EnemyPathType;

[System.Serializable]
public class Floors
{
    /// <summary>
    /// Threshold compared with the player's height; the radar shows the texture of the
    /// highest-indexed floor whose threshold the player is above.
    /// </summary>
    public float floorHeight;
    public Texture floorTexture;
}

[System.Serializable]
[AddComponentMenu("Shooter Engine/GUI/Radar")]

public class Radar : MonoBehaviour
{
    public RadarSnap snap = RadarSnap.Top;
    public PathType routePathfinding = PathType.None;
    public float repathInterval = 1;
    public float routeWidth = 4;

    public Texture2D friendsTexture;
    public Texture2D enemiesTexture;
    
    public Transform target;
    public Texture2D targetTexture;
    /// <summary>
    /// Fraction of the camera's orthographic size within which blips are collected and the target
    /// counts as on the map; with size 40 and 0.75, that is 30 units.
    /// </summary>
    public float effectiveArea = 0.75f;

    public float updateInterval = 0.5f;

    public Transform radarCamera;
    public Transform arrow;

    public Material mapMaterial;
    public Color middayTint = new Color(0.5f, 0.5f, 0.5f, 1.0f);
    public Color midnightTint = new Color(0.235f, 0.235f, 0.235f, 1.0f);
    public Texture mapTexture;
    public Texture cavesTexture;
    public Floors[] floors;

    private Transform t;
    private Camera radarCam;
    private LineRenderer lr;
    private Transform origin;

    private List<Vector3> friendPositions = new List<Vector3>();
    private List<Vector3> enemyPositions = new List<Vector3>();

    private bool hideRadar;

    /// <summary>
    /// Original orthographic size and child scales, multiplied by radarScale on every visible frame
    /// so zoom never compounds.
    /// </summary>
    private float cameraSize;
    private Vector3[] objectScales;

    private Color currColor;
    private bool caves;

    private Material mat;
    private Color color;
    private float alpha = 1;

    private int currFloor;

    private float repathTimer = -1;
    /// <summary>
    /// Player position last seen while the agent was close to the player; compared in Update to
    /// decide when to give up on the agent.
    /// </summary>
    private Vector3 lastGoodPosition;

    /// <summary>
    /// Zoom factor cycling 1, 2, 4, 0.5 and back to 1; being static, it is shared by every radar.
    /// </summary>
    [System.NonSerialized]public static float radarScale = 1.0f;

    public void Awake()
    {
        LevelStatus.radar = this;       
    }

    public void Start() 
    {
        t = transform;
        radarCam = radarCamera.GetComponent<Camera>();
        if (routePathfinding != PathType.None)
        {
            lr = gameObject.GetComponentInChildren<LineRenderer>();
            origin = lr.transform;
        }

        ScaleRadar();

        cameraSize = radarCam.orthographicSize;
        objectScales = new Vector3[radarCamera.childCount];

        for (int i=0; i<objectScales.Length; i++) objectScales[i] = radarCamera.GetChild(i).localScale;

        mapMaterial.SetColor("_TintColor", middayTint);
        mapMaterial.mainTexture = mapTexture;

        if (arrow != null)
        {
            mat = arrow.GetComponent<Renderer>().material;
            color = mat.GetColor("_TintColor");
        }        

        if (LevelStatus.player.agent != null) LevelStatus.player.agent.enabled = false;
        
		// Blips are collected one second after start and then every updateInterval seconds, not
		// each frame.
		InvokeRepeating("Find", 1, updateInterval);
    }
    
	public void Update () 
    {
        // The radar hides while the GUI is hidden, while a camera other than the player's is
        // current, or during a fade.
        hideRadar = LevelStatus.pauseMenu.hideGUI || LevelStatus.currCamera != LevelStatus.player.camTransform || GameStatus.fade;

        if (!GameStatus.showRadar || GameStatus.headsetMode || hideRadar)
        {
            radarCam.enabled = false;
        }
        else
        {
            radarCam.enabled = true;

            for (int i = 0; i < Input.touchCount; ++i)
            {
                Touch touch = Input.GetTouch(i);
                if (touch.phase == TouchPhase.Began && radarCam.pixelRect.Contains(touch.position))
                {
                    // A touch starting inside the radar viewport steps the zoom: 1 to 2 to 4, then
                    // 8 exceeds 4 and wraps to 0.5.
                    radarScale *= 2;
                    if (radarScale > 4) radarScale = 0.5f;
                }
            }

            if (Input.GetKeyDown(";"))
            {
                radarScale *= 2;
                if (radarScale > 4) radarScale = 0.5f;
            }

            radarCam.orthographicSize = cameraSize * radarScale;
            // Children are scaled by the same factor as the view, so at radarScale 2 the doubled
            // view shows them at their original on-screen size.
            for (int i = 0; i < objectScales.Length; i++) radarCamera.GetChild(i).localScale = (objectScales[i] * radarScale);

            if (!LevelStatus.player.isDead)
            {
                //set radar position <player position>
                t.position = new Vector3(LevelStatus.player.playerTransform.position.x, t.position.y, LevelStatus.player.playerTransform.position.z);
            }

            //set radar rotation <camera eulerangles y>
            radarCamera.rotation = Quaternion.Euler(90, LevelStatus.player.camTransform.eulerAngles.y, 0);

            // Entering caves switches to the caves texture at midday tint; leaving restores the
            // map texture, and the floor and tint logic below takes over again.
            if (cavesTexture != null)
            {
                if (!caves && LevelStatus.skySystem.caves)
                {
                    mapMaterial.SetColor("_TintColor", middayTint);
                    mapMaterial.mainTexture = cavesTexture;
                    caves = true;
                }
                else if (caves && !LevelStatus.skySystem.caves)
                {
                    mapMaterial.mainTexture = mapTexture;
                    caves = false;
                }
            }

            if (!caves)
            {
                if (floors.Length > 1)
                {
                    // Heights are checked in order and the last match wins, so with thresholds 0,
                    // 5, 10 and the player at 7 the floor is 1; below every threshold the previous
                    // floor is kept.
                    for (int i = 0; i < floors.Length; i++) if (LevelStatus.player.playerTransform.position.y > floors[i].floorHeight) currFloor = i;
                    mapMaterial.mainTexture = floors[currFloor].floorTexture;
                }

                // Ambient grayscale 0 gives the midnight tint and 1 the midday tint, with values
                // between blended linearly.
                currColor = Color.Lerp(midnightTint, middayTint, LevelStatus.skySystem.currentAmbientLight.grayscale);
                mapMaterial.SetColor("_TintColor", currColor);            
            }

            // The agent's simulated position is pinned to the player each frame, so its path
            // starts where the player is.
            if (LevelStatus.player.agent != null) LevelStatus.player.agent.nextPosition = LevelStatus.player.t.position;

            if (routePathfinding != PathType.None)
            {
                // A route is only requested while the target is higher than the radar camera and
                // the repath interval has passed; in between, the last drawn route stays.
                if (target != null && target.position.y > radarCamera.position.y && Time.time > repathTimer)
                {
                    if (routePathfinding == PathType.Internal)
                    {
                        if (!LevelStatus.player.agent.enabled) LevelStatus.player.agent.enabled = true;
                        // An agent enabled off a NavMesh is turned off again, and the check at the
                        // end of this block then sets no destination.
                        if (!LevelStatus.player.agent.isOnNavMesh) LevelStatus.player.agent.enabled = false;

                        if (LevelStatus.player.agent.hasPath && LevelStatus.player.agent.path.corners.Length > 1)
                        {
                            lr.enabled = true;
                            lr.startWidth = routeWidth * radarScale;
                            lr.endWidth = routeWidth * radarScale;
                            lr.positionCount = LevelStatus.player.agent.path.corners.Length;

                            for(int i=0; i<LevelStatus.player.agent.path.corners.Length; i++)
                            {
                                Vector3 corner = LevelStatus.player.agent.path.corners[i];
                                // Corners are flattened to the LineRenderer's height so the whole
                                // route lies in one plane under the radar camera.
                                corner.y = origin.position.y;
                                lr.SetPosition(i, corner);
                            }

                            Vector3 agentOffset = LevelStatus.player.agent.nextPosition - LevelStatus.player.t.position;
                            float agentOffsetSqr = agentOffset.sqrMagnitude;

                            Vector3 lastGoodOffset = agentOffset;
                            float lastGoodOffsetSqr = agentOffsetSqr;

                            // Squared distances, so 10 means about 3.16 units. While the agent is
                            // near the player, lastGoodPosition keeps the player's position.
                            if (agentOffsetSqr < 10) lastGoodPosition = LevelStatus.player.t.position;
                            else
                            {
                                lastGoodOffset = lastGoodPosition - LevelStatus.player.t.position;
                                lastGoodOffsetSqr = lastGoodOffset.sqrMagnitude;
                            }

                            Vector3 toSteering = LevelStatus.player.agent.steeringTarget - LevelStatus.player.t.position;
                            toSteering.y = 0;

                            Vector3 steeringToTarget = target.position - LevelStatus.player.agent.steeringTarget;
                            steeringToTarget.y = 0;

                            // When both the agent and the last good position are more than about
                            // 3.16 units from the player, for example 4 units each giving 16 and
                            // 16, the agent is dropped until the next repath enables it. Otherwise
                            // a turn of more than 45 degrees between the heading to the steering
                            // target and the heading from it to the target clears the path so a
                            // new one is planned.
                            if(agentOffsetSqr > 10 && lastGoodOffsetSqr > 10)
                            {
                                lastGoodPosition = LevelStatus.player.t.position;
                                LevelStatus.player.agent.enabled = false;
                            }
                            else if (Vector3.Angle(toSteering, steeringToTarget) > 45) LevelStatus.player.agent.ResetPath();
                        }
                        else
                        {
                            lr.enabled = false;
                            // A path with fewer than two corners cannot be drawn as a line, so it
                            // is cleared.
                            if(LevelStatus.player.agent.hasPath && LevelStatus.player.agent.path.corners.Length<2)
                            {
                                LevelStatus.player.agent.ResetPath();
                                Debug.Log("Radar ResetPath()", this.gameObject);
                            }
                        }

                        // The destination is set after drawing, so the line always shows the path
                        // from the previous request.
                        if(LevelStatus.player.agent.enabled && LevelStatus.player.agent.isOnNavMesh) LevelStatus.player.agent.destination = target.position;
                    }
                    else if (routePathfinding == PathType.AStar)
                    {
                        if (LevelStatus.player.path != null && LevelStatus.player.path.Count > 1)
                        {
                            lr.enabled = true;
                            lr.startWidth = routeWidth * radarScale;
                            lr.endWidth = routeWidth * radarScale;
                            lr.positionCount = LevelStatus.player.path.Count;

                            for (int i = 0; i < LevelStatus.player.path.Count; i++)
                            {
                                Vector3 pos = LevelStatus.player.path[i];
                                pos.y = origin.position.y;
                                lr.SetPosition(i, pos);
                            }
                        }
                        else lr.enabled = false;

                        // DontRequireReceiver avoids an error when nothing on the player handles
                        // the message; as in the internal mode, drawing happens before the
                        // request.
                        if (!LevelStatus.player.hidePlayer) LevelStatus.player.SendMessage("TargetPosition", target.position, SendMessageOptions.DontRequireReceiver);
                    }

                    repathTimer = Time.time + repathInterval;
                }
                else if (target == null || target.position.y <= radarCamera.position.y)
                {
                    // No target, or a target at or below the camera's height, clears the line, the
                    // agent's path and the A* path.
                    lr.enabled = false;
                    if (LevelStatus.player.agent != null && LevelStatus.player.agent.hasPath)
                    {
                        LevelStatus.player.agent.ResetPath();
                        LevelStatus.player.agent.enabled = false;
                    }

                    if (LevelStatus.player.path != null) LevelStatus.player.path = null;
                }
            }
        }
    }

    public void LateUpdate()
    {
        if (radarCam.enabled && arrow != null) arrow.gameObject.SetActive(target != null);

        if (radarCam.enabled && arrow != null && target != null)
        {
            arrow.rotation = Quaternion.FromToRotation(-Vector3.forward, (new Vector3(target.position.x, arrow.position.y, target.position.z) - arrow.position).normalized);

            Vector3 flatPos = target.position;
            flatPos.y = LevelStatus.player.playerTransform.position.y;

            // Distance is measured on the player's height plane; inside the effective area the
            // target is on the map, so the arrow fades out, and outside it fades in.
            if (Vector3.Distance(flatPos, LevelStatus.player.playerTransform.position) < radarCam.orthographicSize * effectiveArea)
            {
                // Lerping by deltaTime*2 closes part of the gap each frame, about 3.3% at 60
                // frames per second, giving a smooth exponential fade.
                alpha = Mathf.Lerp(alpha, 0, Time.deltaTime * 2);
            }
            else
            {
                alpha = Mathf.Lerp(alpha, 1, Time.deltaTime * 2);
            }

            color.a = Mathf.Clamp(alpha, 0, 1);
            mat.SetColor("_TintColor", color);
        }
    }

    public void OnGUI()
    {
        //Friends ids
        if (radarCam.enabled)
        {
            for (int i = 0; i < friendPositions.Count; i++)
            {
                // Screen points from WorldToScreenPoint count y from the bottom and GUI rects from
                // the top, hence Screen.height minus y; the halves centre each icon.
                GUI.DrawTexture(new Rect(friendPositions[i].x - friendsTexture.width * 0.5f, Screen.height - friendPositions[i].y - friendsTexture.height * 0.5f, friendsTexture.width, friendsTexture.height), friendsTexture);
            }
            
            for (int i = 0; i < enemyPositions.Count; i++)
            {
                GUI.DrawTexture(new Rect(enemyPositions[i].x - enemiesTexture.width * 0.5f, Screen.height - enemyPositions[i].y - enemiesTexture.height * 0.5f, enemiesTexture.width, enemiesTexture.height), enemiesTexture);
            }
        }
        
        if (targetTexture != null && target != null && Camera.main != null)
        {
			// With the radar hidden, the marker shows when the target is above the radar camera;
			// with it shown, when the target is within the effective area, measured in 3D here.
			if (!radarCam.enabled ? target.position.y > radarCamera.position.y : Vector3.Distance(target.position, LevelStatus.player.playerTransform.position) < radarCam.orthographicSize * effectiveArea)
            {
                Vector3 guiPos = (!radarCam.enabled) ? Camera.main.WorldToScreenPoint(target.position) : radarCam.WorldToScreenPoint(target.position);
                // In camera space a positive z means in front of the main camera; when hideRadar
                // is set, newPos stays zero, so nothing is drawn in world view.
                Vector3 newPos = (radarCam.enabled || hideRadar) ? Vector3.zero : Camera.main.transform.InverseTransformPoint(target.position);

                if (radarCam.enabled || newPos.z > 0) GUI.DrawTexture(new Rect(guiPos.x - targetTexture.width * 0.5f, Screen.height - guiPos.y - targetTexture.height, targetTexture.width, targetTexture.height), targetTexture);
            }
        }
    }

    public void Find()
    {
        if (!radarCam.enabled) return;

        // Fresh lists each run; positions are screen points taken now, so blips lag the moving map
        // by up to updateInterval.
        friendPositions = new List<Vector3>();

        GameObject[] friends = GameObject.FindGameObjectsWithTag("Friend");
        foreach(GameObject go in friends)
        {
            Transform t = go.transform;

            // Normal mode uses plain 3D distance; real mode leaves the range check to the player's
            // CanSeeTarget with the same radius.
            if ((!GameStatus.realMode && Vector3.Distance(t.position, LevelStatus.player.playerTransform.position) < radarCam.orthographicSize * effectiveArea) || (GameStatus.realMode && LevelStatus.player.playerSpeech.CanSeeTarget(t, radarCam.orthographicSize * effectiveArea)))
            {
                Vector3 pos = radarCam.WorldToScreenPoint(t.position);
                friendPositions.Add(pos);
            }
        }

        enemyPositions = new List<Vector3>();

        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        foreach (GameObject go in enemies)
        {
            Transform t = go.transform;

            if ((!GameStatus.realMode && Vector3.Distance(t.position, LevelStatus.player.playerTransform.position) < radarCam.orthographicSize * effectiveArea) || (GameStatus.realMode && LevelStatus.player.playerSpeech.CanSeeTarget(t, radarCam.orthographicSize * effectiveArea)))
            {
                Vector3 pos = radarCam.WorldToScreenPoint(t.position);
                enemyPositions.Add(pos);
            }
        }
    }

    public void ScaleRadar()
    {
        // Turns the viewport width into pixels and back into a fraction of screen height, giving a
        // square viewport; e.g. width 0.2 on 1920 by 1080 is 384 pixels, a height of about 0.356.
        float viewportHeight = radarCam.rect.width * Screen.width; //Keep width constant
        viewportHeight /= Screen.height; //Calculate height

        if (snap == RadarSnap.Top)
        {
            // Top snap moves y so that, once the new height is applied, the top edge stays at the
            // old yMax.
            float newPos = radarCam.rect.yMax - viewportHeight;
            Rect rectPos = radarCam.rect;
            rectPos.y = newPos;
            radarCam.rect = rectPos;
        }

        float newHeight = viewportHeight;
        Rect rectHeight = radarCam.rect;
        rectHeight.height = newHeight;
        radarCam.rect = rectHeight;
	}
}
