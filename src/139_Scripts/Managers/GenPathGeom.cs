using System;
using UnityEngine;


// Path geometry generator: the points of turns, go-tos, spirals and orbits.
// The returned arrays come from a pool; callers give them back with Clear(false, true).
public static class GenPathGeom
{
    public enum StdLenKind
    {
        Linear0,
        Linear2
    }


    public static float ComputeDistToFlat(Vector3 startDir, float radius, float slopeCoef)
    {
        throw new NotImplementedException();
    }

    public static float GetStandardLength(StdLenKind kind, float radius)
    {
        throw new NotImplementedException();
    }

    public static ArrayR<GenPointGeom> CreateTurnPath(Vector3 startPos, Vector3 startDir, float endAltitude, Vector3 endDir,
                                                      float radius, float distPrep, float overshootDist, float slopeCoef)
    {
        throw new NotImplementedException();
    }

    public static ArrayR<GenPointGeom> CreateSpiralPath(Vector3 startPos, Vector3 startDir, float endAltitude, float side,
                                                        float radius, float distPrep, float slopeCoef)
    {
        throw new NotImplementedException();
    }

    public static ArrayR<GenPointGeom> CreateGoToPath(Vector3 startPos, Vector3 startDir, Vector3 endPos, Vector3 endDir,
                                                      float radius, float distPrep, float slopeCoef, bool append)
    {
        throw new NotImplementedException();
    }

    public static ArrayR<GenPointGeom> CreateOrbitEx(Vector3 startPos, Vector3 startDir, Vector3 center,
                                                     float radiusIn, float radiusOut, out int closePointIdx)
    {
        throw new NotImplementedException();
    }
}
