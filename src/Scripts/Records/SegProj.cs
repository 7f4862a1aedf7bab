/*
 * Records where a point projects onto a path segment: the segment, the projected location, the
 * relative position along it, the horizontal and vertical distances, and whether it falls inside.
 * The Data properties alias those fields, and the operators order projections by horizontal
 * distance.
 */
using UnityEngine;


public sealed class SegProj {

	/// <summary>
	/// Each value is a distinct power of two, so values can be combined with bitwise OR.
	/// </summary>
	public enum SearchDir {
		BackOnly     = 0x1,
		ForwardOnly  = 0x2,
		BackFirst    = 0x4,
		ForwardFirst = 0x8,
		Siblings     = 0x10
	}

	public PathSegment Segment;
	public Vector3 Location;
	public float RelativeLoc;
	public float HDist;
	public float VDist;
	public bool IsInside;

	public SegProj(PathSegment segment, Vector3 point, Vector3 location, float relativeLoc, bool isInside) {
		Segment = segment;
		Location = location;
		RelativeLoc = relativeLoc;
		// Example: a diff of (3, -2, 4) gives HDist 5 and VDist -2.
		Vector3 diff = (point - location);
		HDist = new Vector2(diff.x, diff.z).magnitude;
		VDist = diff.y;
		IsInside = isInside;
	}

	public SegProj(PathSegment segment, Vector3 location, bool dataBool = false, float data1 = -1, float data2 = -1, float data3 = -1) {
		Segment = segment;
		Location = location;
		// The Data setters write IsInside, RelativeLoc, HDist and VDist, so the -1 defaults end up
		// in those fields.
		DataBool = dataBool;
		Data1 = data1;
		Data2 = data2;
		Data3 = data3;
	}
	
	
	/// <summary>
	/// Example: HDist 5 and VDist -7 give 7.
	/// </summary>
	public float ApproxDeviation { get { return Mathf.Max(HDist, Mathf.Abs(VDist)); } }


	
	// This hack allows SegProj class to behave like a Vector4 in KDNode.
	public bool DataBool {
		get { return IsInside; }
		set { IsInside = value; }
	}

	public float Data1 {
		get { return RelativeLoc; }
		set { RelativeLoc = value; }
	}

	public float Data2 {
		get { return HDist; }
		set { HDist = value; }
	}

	public float Data3 {
		get { return VDist; }
		set { VDist = value; }
	}

		
	/// <summary>
	/// Only HDist is compared, so projections with equal HDist but different VDist are neither
	/// smaller nor larger.
	/// </summary>
	public static bool operator < (SegProj sp1, SegProj sp2) {
		return sp1.HDist < sp2.HDist;
	}

	public static bool operator > (SegProj sp1, SegProj sp2) {
		return sp1.HDist > sp2.HDist;
	}

	public static bool operator <= (SegProj sp1, SegProj sp2) {
		return sp1.HDist <= sp2.HDist;
	}

	public static bool operator >= (SegProj sp1, SegProj sp2) {
		return sp1.HDist >= sp2.HDist;
	}

}
