using System.Collections.Generic;
using UnityEngine;
using Exploder.Utils;


/// <summary>
/// Only the first instance registers as Useful.UsePathsManager; later ones destroy themselves.
/// </summary>
public class PathsManager : MonoBehaviour {

	public const int MissionPathsBaseId = 4000;
	public const int CargoPathsBaseId = 6000;
	public const int TransitPathsBaseId = 8000;

	public GameObject PathPrefab;
	public GameObject PathPointPrefab;
	public GameObject PathSegmentPrefab;
	public List<Path> Paths;
	[HideInInspector]
	public Transform TestPathStart;
	[HideInInspector]
	public Transform TestPathCenter;
	[HideInInspector]
	public int GizmosScale = 1;
	[HideInInspector]
	public bool InGame = false;
	[Space(6f)]
	public int NextPathId;


	public static float SafeMaxSlopeUp {
		get {
			return 0.40499997f;
		}
	}
	public static float SafeMaxSlopeDown {
		get {
			return 0.495f;
		}
	}
	public static float ComputeDistToFlat(Vector3 startDir, float radius, float slopeCoef) {
		return GenPathGeom.ComputeDistToFlat(startDir, radius, slopeCoef);
	}

	void Awake()  {
		if (Useful.UsePathsManager == null) {
			Useful.UsePathsManager = this;
			InGame = true;
			// Inactive prefabs give inactive clones, whose Awake waits until they are activated;
			// CreateAndAddPath relies on this to set ids first.
			PathPrefab.SetActive(false);
			PathPointPrefab.SetActive(false);
			PathSegmentPrefab.SetActive(false);
		}
		else {
			// ERR: Allow only one instance.
			Destroy(gameObject);
		}
	}


	void OnDestroy() {
		// Reactivate any reference prefab objects.
		PathPrefab.SetActive(true);
		PathPointPrefab.SetActive(true);
		PathSegmentPrefab.SetActive(true);
	}


	/* Path stuff
	 ************/

	public Path GetPathById(int pathId) {
		// First match, or null.
		return Paths.Find((Path path) => path.PathId == pathId);
	}


	public Path CreateAndAddPath(int pathId, Vector3 position, Transform parent = null) {
		GameObject newObj = Instantiate(PathPrefab, position, Quaternion.identity);
		// Pads to four digits: 42 gives "Path_0042".
		newObj.name = "Path_" + pathId.ToString("0000");
		newObj.transform.parent = (parent != null) ? parent : transform;
		Path newPath = newObj.GetComponent<Path>();
		// Assign parameters BEFORE executing Awake().
		newPath.PathId = pathId;
		newPath.Manager = this;
		Paths.Add(newPath);
		return newPath;
	}


	/// <summary>
	/// With neither given, looks up id -1; nothing happens when no path matches.
	/// </summary>
	public void DestroyAndRemovePath(Path path = null, int pathId = -1) {
		if (path == null) {
			path = GetPathById(pathId);
		}

		if (path != null) {
			Paths.Remove(path);
			Destroy(path.gameObject);
		}
	}


	public void RegisterUnregisterPrefabPath(Path prefabPath, bool register) {
		if (register) {
			prefabPath.Manager = this;
			Paths.Add(prefabPath);
		}
		else {
			Paths.Remove(prefabPath);
		}
	}



	/* Common paths generators
	 *************************/

	public Path GenerateTurnPath(int pathId, Vector3 startPos, Vector3 startDir, float endAltitude, Vector3 endDir, float radius, float distPrep, float slopeCoef, float distTotal = float.MaxValue) {
		// distTotal caps the overshoot; a zero endDir builds a spiral instead, with distTotal
		// taken as the side.
		return GeneratePath(pathId, startPos, startDir, endAltitude, Vector3.zero, endDir, distTotal, radius, distPrep, slopeCoef);
	}


	public Path GenerateGoToPath(int pathId, Vector3 startPos, Vector3 startDir, Vector3 endPos, Vector3 endDir, float radius, float distPrep, float slopeCoef, bool canTransition = true) {
		// float.MinValue as the altitude selects a go-to, so turns and spirals can't target it;
		// canTransition goes in as 1 or 0.
		return GeneratePath(pathId, startPos, startDir, float.MinValue, endPos, endDir, canTransition ? 1f : 0f, radius, distPrep, slopeCoef);
	}


	public Path GenerateSpiralPath(int pathId, Vector3 startPos, Vector3 startDir, float endAltitude, float side, float radius, float distPrep, float slopeCoef) {
		return GeneratePath(pathId, startPos, startDir, endAltitude, Vector3.zero, Vector3.zero, side, radius, distPrep, slopeCoef);
	}


	/// <summary>
	/// param is the overshoot cap, the side, or the transition flag, depending on the kind.
	/// </summary>
	private Path GeneratePath(int pathId, Vector3 startPos, Vector3 startDir, float endAltitude, Vector3 endPos, Vector3 endDir,
							  float param, float radius, float distPrep, float slopeCoef, bool append = false) {
		// Important for proper terrain height interpolation.
		float segLenMax = GenPathGeom.GetStandardLength(GenPathGeom.StdLenKind.Linear2, radius);

		// Create and configure new path.
		Path newPath = CreateAndAddPath(pathId, startPos);
		// Awake runs here, after PathId and Manager are set.
		newPath.gameObject.SetActive(true);

		// Create main path points list.

		PathSegment.SegmentType segType;
		ArrayR<GenPointGeom> mainPoints;
		if (endAltitude != float.MinValue) {
			if (endDir != Vector3.zero) {
				segType = PathSegment.SegmentType.Turn;
				float overshootDist = param;
				mainPoints = GenPathGeom.CreateTurnPath(startPos, startDir, endAltitude, endDir, radius, distPrep, overshootDist, slopeCoef);
			}
			else {
				segType = PathSegment.SegmentType.Spiral;
				float side = param;
				mainPoints = GenPathGeom.CreateSpiralPath(startPos, startDir, endAltitude, side, radius, distPrep, slopeCoef);
			}
		}
		else {
			segType = (param > 0f) ? PathSegment.SegmentType.Transition : PathSegment.SegmentType.GoToPoint;
			mainPoints = GenPathGeom.CreateGoToPath(startPos, startDir, endPos, endDir, radius, distPrep, slopeCoef, append);
		}

		// Add first/start point before the other ones.

		PathPoint prevPoint = newPath.AddPoint(startPos, startDir, null, false);

		// Add intermediate points to the path, from generated data.

		for (int i = 1, iLast = mainPoints.Count - 1; i < iLast; i++) {
			GenPointGeom genPoint = mainPoints[i];
			Vector3 realPos = genPoint.P;

			// Adjust point altitude.
			Vector3 prevPos = mainPoints[i - 1].P;
			Vector3 nextPos = mainPoints[i + 1].P;
			if (i > 1) {
				// prevPortion puts point i on the line between its neighbors: equal runs give 0.5.
				// The altitude becomes the mean of its own and that line's. The first point after
				// the start is not smoothed.
				float prevPortion = genPoint.HDistNext / (genPoint.HDistNext + mainPoints[i - 1].HDistNext);
				realPos.y = 0.5f * (realPos.y + prevPos.y * prevPortion + nextPos.y * (1f - prevPortion));
			}

			// Create and link new point.
			prevPoint = newPath.AddPoint(realPos, nextPos - prevPos, prevPoint, segLenMax);
		}

		// Add last/end point after the other ones.

		prevPoint = newPath.AddPoint(mainPoints.LastElement.P, mainPoints.LastElement.V, prevPoint, segLenMax);

		// If the path is of general Go-To type create bonus approach part at the end,
		// for better terrain height approximation, and to land the craft more smoothly.

		if (segType == PathSegment.SegmentType.Transition) {
			if (endDir == Vector3.zero) {
				// Without endDir, the bonus points continue along the last heading.
				endDir = prevPoint.Forward;
			}
			PathSegment.Param bonusParam = new PathSegment.Param(PathSegment.ParamKind.NoCollisionCheck, string.Empty);
			float bonusLenMax = GenPathGeom.GetStandardLength(GenPathGeom.StdLenKind.Linear0, radius);
			for (int i = 0; i < 3; i++) {
				// Points at 4, 6 and 8 turn steps past endPos: radius 100 gives about 157, 236 and
				// 314.
				prevPoint = newPath.AddPoint(endPos + endDir * bonusLenMax * (i * 2 + 4), endDir, prevPoint, segLenMax);
				if (i > 0) {
					// SegmentsIn[0] is the segment into the returned point; the first bonus
					// segment keeps its default params.
					prevPoint.SegmentsIn[0].AppendModifyParams(bonusParam);
				}
			}
		}

		// Restore main generation array/list in its pool, and return path.
		mainPoints.Clear(false, true);
		return newPath;
	}




	public Path GenerateOrbitPathEx(int pathId, Vector3 startPos, Vector3 startDir, Vector3 center,
									float radiusIn, float radiusOut, float heightIncreaseWithRad,
									float speedLimitKmh) {
		// Create and configure new path.
		Path newPath = CreateAndAddPath(pathId, startPos);
		newPath.gameObject.SetActive(true);

		// Create main path points list.
		int closePointIdx;
		ArrayR<GenPointGeom> mainPoints = GenPathGeom.CreateOrbitEx(startPos, startDir, center, radiusIn, radiusOut, out closePointIdx);


		// Add all points to path object.

		PathSegment.Param param = new PathSegment.Param(PathSegment.ParamKind.Flight, string.Empty);
		float rateInv = 1f / radiusIn;		// Orbit rate around focal point.
		float heightSign = 0f;				// Direction of the height change.
		float heightDelta = 0f;				// Remaining altitude to change to match high formula.
		// Start pitch as rise per horizontal unit.
		float prevPitchVal = startDir.y / Mathf.Sqrt(startDir.x * startDir.x + startDir.z * startDir.z);
		float pitchVal = prevPitchVal;		// Current climb/descend pitch.
		PathPoint prevPoint = newPath.AddPoint(startPos, startDir, null, false);
		PathPoint closePoint = null;
		for (int i = 1; i < mainPoints.Count; i++) {
			// Set point constant values.

			GenPointGeom genPoint = mainPoints[i];
			Vector3 realPos = genPoint.P;

			// Adjust point altitude to match required height.
			if (rateInv > 0f) {
				// Target altitude.
				float orbitDeviation = (realPos - center).magnitude;
				// Altitude grows with distance from the center: radiusIn 100, distance 150, factor
				// 20 gives center.y + 10. Generated points sit at center.y, so the distance is
				// horizontal.
				float heightToTgt = center.y + heightIncreaseWithRad * (orbitDeviation * rateInv - 1f);

				// Get direction of height change.
				float heightNow = prevPoint.Position.y;
				heightSign = Mathf.Sign(heightToTgt - heightNow);

				// Target altitude must make progress towards destination, or stay the same, using climb/descend.
				heightDelta = heightSign * (heightToTgt - heightNow);
				if (heightDelta > 0f) {
					// Pitch changes by at most 0.1 per point, within ±0.3.
					pitchVal = Mathf.Clamp(prevPitchVal + heightSign * 0.1f, -0.3f, 0.3f);
					float ptDist = (realPos - mainPoints[i - 1].P).magnitude;
					float ptVal = ptDist * pitchVal * heightSign;
					if (heightDelta <= ptVal) {
						// Flying near the orbit end, but maybe the curve exceeds the circular path, because it's too tight.
						if (i > closePointIdx) {
							// Generate more points until height match, keeping xz constant.
							for (int j = closePointIdx; j < i; j++) {
								mainPoints.Add(mainPoints[j]);
							}
							closePointIdx = i;
							pitchVal = 0f;
							rateInv = 0f;
						}
						else {
							// Compute smaller curve to reach the required height, within the remaining distance.
							pitchVal = heightDelta / (ptDist * heightSign);
						}
						heightDelta = 0f;
					}
					else {
						// Continue changing altitude with curve.
						heightDelta -= ptVal;
					}
				}
				else {
					// If the orbit is tight, we reach high by reversing, but we should continue flying orbit normally.
					pitchVal = 0f;
				}
				// Offset by the altitude still to go; 0 puts the point on the target.
				realPos.y = heightToTgt - heightSign * heightDelta;

			}
			else {
				// Flat orbit, maintain high holding pattern at the maximum reached.
				realPos.y = center.y;
			}
			Vector3 realDir = genPoint.V;
			realDir.y = pitchVal;

			// Create and link new point.
			PathPoint newPoint = newPath.AddPoint(realPos, realDir, prevPoint, true);
			prevPoint = newPoint;
			prevPitchVal = pitchVal;

			// Set segment-point parameters, like velocity limits.

			PathSegment newSegment = newPoint.SegmentsIn[0];
			// Full limit from the loop-back point on; before it, scaled by the tighter turn
			// radius: 50 on radiusIn 100 with a limit of 300 gives 150. Later points keep the
			// Value set here.
			if (i == closePointIdx) {
				closePoint = newPoint;
				param.Value = speedLimitKmh.ToString();
			}
			else if (i < closePointIdx) {
				float adaptVal = Mathf.Min(newSegment.TurnRadStart, newSegment.TurnRadEnd) / radiusIn;
				param.Value = (adaptVal * speedLimitKmh).ToString();
			}
			newSegment.SetParams(param);
		}

		// Create loopback path (ORBIT DOTTED SPHERE) to make orbit infinite.

		if (closePoint != null) {
			// Closes the circle so the orbit runs forever; closePoint stays null only when
			// closePointIdx stayed -1.
			PathSegment newSegment = prevPoint.LinkToPoint(closePoint, true, this);
			newSegment.SetParams(param);
		}
		else {
			Debug.LogError("No loopback point when generating orbit path!");
		}

		// Restore main generation array/list in its pool, and return path.
		mainPoints.Clear(false, true);
		return newPath;
	}


	public Path GenerateOrbitPath(int pathId, Vector3 startPos, Vector3 startDir, Vector3 center,
								  float radiusIn, float radiusOut, float speedLimitKmh) {
		// Create and configure new path.
		Path newPath = CreateAndAddPath(pathId, startPos);
		newPath.gameObject.SetActive(true);

		// Create main path points list.
		// Note: at least part of the path is planar, with different altitudes, so the points will be made in 2D,
		// and then updated after with the proper altitudes.

		Vector2 startPos2D = new Vector2(startPos.x, startPos.z);
		Vector2 startDir2D = Useful.GetPlanarVector2D(startDir, true);
		Vector2 center2D = new Vector2(center.x, center.z);

		// Pairs: even entries positions, odd entries headings. Not from the pool, so not given
		// back.
		ArrayR<Vector2> mainPoints = new ArrayR<Vector2>(0, 64);
		mainPoints.Add(startPos2D);
		mainPoints.Add(startDir2D);
		float dot = Vector2.Dot(center2D - startPos2D, startDir2D);

		int iMax = 100;

		float cross = Useful.Cross2D(center2D - startPos2D, startDir2D);
		if (dot > 0f && cross < radiusIn) {
			// Start forward and closer than expected for the inner circle, so build parallel path.
			Vector2 orbCenterIn = startPos2D + new Vector2(startDir2D.y, -startDir2D.x) * radiusOut;
			// Create circle-segments that move forward until we reach the inner circle.
			do {
				Vector2 radDir = new Vector2(startDir2D.y, -startDir2D.x);
				Vector2 turnDir = Useful.RotateVector2D(radDir, 22.5f);
				startPos2D = orbCenterIn - turnDir * radiusOut;
				startDir2D = new Vector2(-turnDir.y, turnDir.x);
				float prevDot = dot;
				dot = Vector2.Dot(center2D - startPos2D, startDir2D);
				cross = Useful.Cross2D(center2D - startPos2D, startDir2D);
				if (dot <= 0f) {
					// Overshot the target, compute a tangent to the circle.
					Vector2 pt0 = mainPoints[mainPoints.Count - 2];
					Vector2 v0 = mainPoints[mainPoints.Count - 1];
					float ratio = Mathf.Clamp01(prevDot / Vector2.Distance(pt0, startPos2D));
					mainPoints.Add(Vector2.Lerp(pt0, startPos2D, ratio));
					mainPoints.Add(Vector2.Lerp(v0, startDir2D, ratio).normalized);
					break;
				}
				else {
					mainPoints.Add(startPos2D);
					mainPoints.Add(startDir2D);
				}
				// The budget of 100 is shared with the next loop.
				iMax--;
				if (iMax < 0) {
					Debug.LogError("Infinite loop when generating orbit path!");
					break;
				}
			}
			while (cross < radiusIn);
		}

		// Continues from the last pair, whether or not parallel arcs were added.
		startPos2D = mainPoints[mainPoints.Count - 2];
		startDir2D = mainPoints[mainPoints.Count - 1];
		Vector2 center2DMod = startPos2D + new Vector2(-startDir2D.y, startDir2D.x) * radiusIn;
		int arcStart = -1;
		// Create circle-segments that move forward until we reach the highest PI exactly.
		while (true) {
			Vector2 radDir = new Vector2(-startDir2D.y, startDir2D.x);
			Vector2 turnDir = Useful.RotateVector2D(radDir, -22.5f);
			startPos2D = center2DMod - turnDir * radiusIn;
			startDir2D = new Vector2(turnDir.y, -turnDir.x);
			float prevDot = dot;
			dot = Vector2.Dot(center2D - startPos2D, startDir2D);
			cross = Useful.Cross2D(center2D - startPos2D, startDir2D);
			if (cross <= radiusIn) {
				if (dot >= 0f || prevDot >= 0f) {
					// Find point on the circle with a line that goes through the center (and prevDot/dot have different signs).
					arcStart = mainPoints.Count;
					startPos2D = center2D - turnDir * radiusIn;
					mainPoints.Add(startPos2D);
					mainPoints.Add(startDir2D);
					break;
				}
			}
			mainPoints.Add(startPos2D);
			mainPoints.Add(startDir2D);
			iMax--;
			if (iMax < 0) {
				Debug.LogError("Infinite loop when generating orbit path!");
				break;
			}
		}

		// Create main horizontal circle around the highest PI.
		// The exit doesn't need to be computed exactly, as the main loop will generate it again.
		for (int i = 1; i < 16; i++) {
			Vector2 radDir = new Vector2(-startDir2D.y, startDir2D.x);
			Vector2 turnDir = Useful.RotateVector2D(radDir, -22.5f);
			startPos2D = center2D - turnDir * radiusIn;
			startDir2D = new Vector2(turnDir.y, -turnDir.x);
			mainPoints.Add(startPos2D);
			mainPoints.Add(startDir2D);
		}

		// Add all points to path object.

		PathSegment.Param param = new PathSegment.Param(PathSegment.ParamKind.Flight, string.Empty);
		float dirChange = startDir.y / Mathf.Sqrt(startDir.x * startDir.x + startDir.z * startDir.z);
		// Mathf.Sign(0) is 1; upperProgress is then 0 and points stay at center.y.
		float dirPitchRate = Mathf.Sign(center.y - startPos.y);
		float upperProgress = dirPitchRate * (center.y - startPos.y);
		PathPoint prevPoint = newPath.AddPoint(startPos, startDir, null, false);
		PathPoint closePoint = null;
		// Steps over pairs, from the one after the start.
		for (int i = 2; i < mainPoints.Count; i += 2) {
			// Set point constant values.

			Vector2 realPos = mainPoints[i];
			Vector2 realDir = mainPoints[i + 1];
			if (upperProgress > 0f) {
				// Keep increasing/decreasing until we reach the exact upper rad altitude.
				dirChange = Mathf.Clamp(dirChange + dirPitchRate * 0.1f, -0.3f, 0.3f);
				float segLen = (mainPoints[i] - mainPoints[i - 2]).magnitude;
				float dirMinus = segLen * dirChange * dirPitchRate;
				// Unlike GenerateOrbitPathEx, the pitch drops straight to 0 and the altitude snaps
				// to center.y.
				if (upperProgress <= dirMinus) {
					dirChange = 0f;
					upperProgress = 0f;
					// Repeats the circle pairs up to i, as in GenerateOrbitPathEx, moving the
					// loop-back to i.
					if (i > arcStart) {
						for (int j = arcStart; j < i; j += 2) {
							mainPoints.Add(mainPoints[j]);
							mainPoints.Add(mainPoints[j + 1]);
						}
						arcStart = i;
					}
				}
				else {
					upperProgress -= dirMinus;
				}
			}
			else {
				dirChange = 0f;
			}

			// Create and link new point.
			PathPoint newPoint = newPath.AddPoint(new Vector3(realPos.x, center.y - dirPitchRate * upperProgress, realPos.y),
												  new Vector3(realDir.x, dirChange, realDir.y), prevPoint, true);
			prevPoint = newPoint;

			// Set segment-point parameters, like velocity limits.

			PathSegment newSegment = newPoint.SegmentsIn[0];
			if (i == arcStart) {
				closePoint = newPoint;
				// One decimal: 123.456 gives "123.5".
				param.Value = speedLimitKmh.ToString("F1");
			}
			else if (i < arcStart) {
				float adaptVal = Mathf.Min(newSegment.TurnRadStart, newSegment.TurnRadEnd) / radiusIn;
				param.Value = (adaptVal * speedLimitKmh).ToString("F1");
			}
			newSegment.SetParams(param);
		}

		// Create loopback path (ORBIT DOTTED SPHERE) to make orbit infinite.

		if (closePoint != null) {
			PathSegment newSegment = prevPoint.LinkToPoint(closePoint, true, this);
			newSegment.SetParams(param);
		}
		else {
			Debug.LogError("No loopback point when generating orbit path!");
		}

		return newPath;
	}


	/* Miscellaneous methods
	 ***********************/

	public void RefreshGizmosScale() {
		float pointScale;
		float tubeScale = 1f;
		// Tubes stay at 1 for 0 and 1; any other value, negatives too, above 3 uses 30.
		switch (GizmosScale) {
		case 0:  pointScale = 0.25f;						break;
		case 1:  pointScale = 1f;							break;
		case 2:  pointScale = tubeScale = 4f;				break;
		case 3:  pointScale = tubeScale = 10f;				break;
		default: pointScale = tubeScale = 30f;				break;
		}

		PathPoint.RefreshGizmosScale(pointScale, tubeScale);
		PathSegment.RefreshGizmosScale(pointScale, tubeScale);
	}

}
