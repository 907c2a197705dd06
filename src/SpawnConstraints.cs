/*
 * Picks a random spawn point inside a room polygon taken from a CollisionShape2D's points.
 * GetSpawnPosition classifies each vertex by its neighbours and picks a random enabled corner. It
 * builds a rectangle from that corner's neighbours, pulls it against the walls, then shrinks and
 * caps it by the per-side wall distances. A point is sampled in it and shifted or resampled until
 * a minimum-distance footprint clears every prop rectangle, with Vector2.zero returned when any
 * step fails. With a debug room shape set, Update reruns this every frame, in edit mode too.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpawnConstraint
{
}

[ExecuteInEditMode]
public class SpawnConstraints : MonoBehaviour
{
    /// <summary>
    /// When set, enables Update's debug sampling and the debug line drawing; when null, Start
    /// disables the component.
    /// </summary>
    [SerializeField] private CollisionShape2D m_debugRoomShape = null;
    [SerializeField] private float m_zDepth = 0f;

    /// <summary>
    /// Exponent for corner weighting in CalcPointInRect; values of 1 or less give a uniform sample.
    /// </summary>
    [SerializeField] private int m_cornerWeight = 0;

    /// <summary>
    /// Grid step passed to Utils.Snap for each point CalcPointInRect returns.
    /// </summary>
    [SerializeField] private float m_snap = 1.0f;
    /// <summary>
    /// Which corner types may be chosen; copied into m_spawnFrom at the start of each
    /// GetSpawnPosition call.
    /// </summary>
    [SerializeField] private bool m_spawnFromTopLeft = true;
    [SerializeField] private bool m_spawnFromTopRight = true;
    [SerializeField] private bool m_spawnFromBottomLeft = true;
	[SerializeField] private bool m_spawnFromBottomRight = true;
    /// <summary>
    /// m_min is the gap kept from that wall and also sizes the prop-clearance footprint; Max caps
    /// how far from the corner's walls the point may go.
    /// </summary>
    [SerializeField] private MinMaxRange m_distLeft = new MinMaxRange( 0f, 1000f );
    [SerializeField] private MinMaxRange m_distRight = new MinMaxRange( 0f, 1000f );
    [SerializeField] private MinMaxRange m_distTop = new MinMaxRange( 0f, 1000f );
    [SerializeField] private MinMaxRange m_distBottom = new MinMaxRange( 0f, 1000f );

    /// <summary>
    /// Indexed by tAlignType; the InternalCorner slot is always set false, so internal corners are
    /// never chosen.
    /// </summary>
    private bool[] m_spawnFrom = new bool[(int)tAlignType.Count];
    /// <summary>
    /// Per corner type, the unit-square corner that CalcPointInRect's weighting pulls towards, e.g.
    /// TopLeft (0,1) favours the left and top of the rectangle.
    /// </summary>
    private static readonly Vector2[] s_alignDirectionRelative =
    {
        new Vector2( 0f, 1f ), new Vector2( 1f, 1f ),
        new Vector2( 0f, 0f ), new Vector2( 1f, 0f ),
        new Vector2( 0f, 0f )
    };
    /// <summary>
    /// Per corner type, the direction from that corner into the room, e.g. TopLeft points right and
    /// down; MakeRectInWall ignores walls whose normal has a positive dot product with it.
    /// </summary>
    private static readonly Vector2[] s_alignDirection =
    {
        new Vector2( 1f, -1f ), new Vector2( -1f, -1f ),
        new Vector2( 1f, 1f ), new Vector2( -1f, 1f ),
        new Vector2( 1f, 1f ) // just use (1,1) for internal
    };

    /// <summary>
    /// Order must match both static arrays and the m_spawnFrom indices set in GetSpawnPosition.
    /// </summary>
    private enum tAlignType
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,

        InternalCorner,

        Count
    }

    public Vector3[] EditorGetEdgeVerts()
    {
        // Corners of the minimum-distance footprint around this transform, in the order
        // bottom-left, top-left, top-right, bottom-right; z comes from the transform.
        return new Vector3[]
        {
            transform.position + new Vector3( -m_distLeft.m_min, -m_distBottom.m_min ),
            transform.position + new Vector3( -m_distLeft.m_min, m_distTop.m_min ),
            transform.position + new Vector3( m_distRight.m_min, m_distTop.m_min ),
            transform.position + new Vector3( m_distRight.m_min, -m_distBottom.m_min )
        };
    }

    public void SetDistFromWall( float dist )
    {
        // Every side gets the same minimum gap, with 1000 as the second range value, as in the
        // field defaults.
        m_distLeft = new MinMaxRange( dist, 1000f );
        m_distRight = new MinMaxRange( dist, 1000f );
        m_distTop = new MinMaxRange( dist, 1000f );
        m_distBottom = new MinMaxRange( dist, 1000f );
    }

    public Rect GetMinRect()
    {
        // Footprint around the origin with the minimum distances as extents, e.g. left 2, right 3,
        // bottom 1, top 4 gives x from -2 to 3 and y from -1 to 4; GetSpawnPosition recentres it
        // on each candidate.
        return new Rect( -m_distLeft.m_min, -m_distBottom.m_min,
                            m_distLeft.m_min + m_distRight.m_min, m_distBottom.m_min + m_distTop.m_min );
    }

    public float GetZDepth()
    {
        return m_zDepth;
    }

    /// <summary>
    /// Moves one corner of the min/max rectangle onto a single wall edge when the rectangle's span
    /// along that edge overlaps it; min and max are updated in place.
    /// </summary>
    private static void MakeRectInWall( Vector2 direction, ref Vector2 min, ref Vector2 max, Vector2 start, Vector2 end )
    {
        Vector2 wallDir = ( end - start ).normalized;
        Vector2 wallNormal = Utils.GetVector2TangentR( wallDir );

        // is spawning from the wall, check it's not spawning from the inside of the shape
        if ( Vector2.Dot( wallNormal, direction ) > 0f )
        {
            return;
        }

        // is the rect in bounds? normal spawing/handling
        float wallA = Vector2.Dot( wallDir, start );
        float wallB = Vector2.Dot( wallDir, end );
        float wallMin = Mathf.Min( wallA, wallB );
        float wallMax = Mathf.Max( wallA, wallB );
        float dirMin = Vector2.Dot( wallDir, min );
        float dirMax = Vector2.Dot( wallDir, max );

        // check spawn is no where near a joint or edge in the wall
        bool bWallCheck = ( dirMin < ( wallMin + 1f ) && dirMax < ( wallMin + 1f ) ) ||
                          ( dirMin > ( wallMax - 1f ) && dirMax > ( wallMax - 1f ) );
        // bWallCheck is true when both rectangle corners lie beyond the same end of the edge,
        // counting a 1-unit margin, so the edge is skipped.
        if ( !bWallCheck )
        {
            float orthoD = Vector2.Dot( wallNormal, start );
            // A normal with a positive x or y component moves min; otherwise max is moved.
            if ( wallNormal.x > 0.1f || wallNormal.y > 0.1f )
            {
                // d is the corner's signed distance from the wall line. Example: normal (1,0) with
                // the wall at x 5 and min.x 3 gives d -2, so min.x moves out to 5; a corner on or
                // past the wall is left alone.
                float d = Vector2.Dot( wallNormal, min ) - orthoD;
                if ( d < 0f )
                {
                    min = min - wallNormal * d;
                }
            }
            else
            {
                float d = Vector2.Dot( wallNormal, max ) - orthoD;
                if ( d < 0f )
                {
                    max = max - wallNormal * d;
                }
            }
        }
    }

    /// <summary>
    /// Runs MakeRectInWall over each edge in point order, from points[i] to the next point with
    /// wraparound, so each clamp sees the earlier edges' results.
    /// </summary>
    private void MakeRectInWalls( tAlignType spawnFrom, List<Vector2> points, ref Rect rect )
    {
        Vector2 min = new Vector2( rect.xMin, rect.yMin );
        Vector2 max = new Vector2( rect.xMax, rect.yMax );

        // prev holds the following vertex index; it starts at 1 and wraps to 0 for the closing
        // edge.
        int prev = 1;
        for ( int i = 0; i < points.Count; ++i )
        {
            if ( prev >= points.Count )
            {
                prev = 0;
            }

            MakeRectInWall( s_alignDirection[(int)spawnFrom], ref min, ref max, points[i], points[prev] );

            rect.xMin = min.x;
            rect.xMax = max.x;
            rect.yMin = min.y;
            rect.yMax = max.y;

            ++prev;
        }

        rect.xMin = min.x;
        rect.xMax = max.x;
        rect.yMin = min.y;
        rect.yMax = max.y;
    }

    /// <summary>
    /// Classifies a vertex by where its neighbours lie, ignoring offsets of 1 unit or less.
    /// Example: prev (0,0), curr (0,10), next (10,10) has the previous point below and the next to
    /// the right, giving TopLeft. Other patterns, such as straight runs, give InternalCorner.
    /// </summary>
    private static tAlignType GetCornerType( Vector2 pointPrev, Vector2 pointCurr, Vector2 pointNext )
    {
        bool bTopPrev = pointPrev.y < ( pointCurr.y - 1f );
        bool bLeftPrev = pointPrev.x < ( pointCurr.x - 1f );
        bool bBottomPrev = pointPrev.y > ( pointCurr.y + 1f );
        bool bRightPrev = pointPrev.x > ( pointCurr.x + 1f );
        bool bTopNext = pointNext.y < ( pointCurr.y - 1f );
        bool bLeftNext = pointNext.x < ( pointCurr.x - 1f );
        bool bBottomNext = pointNext.y > ( pointCurr.y + 1f );
        bool bRightNext = pointNext.x > ( pointCurr.x + 1f );

        tAlignType result = tAlignType.TopLeft;
        if ( bTopPrev && bRightNext )
        {
            result = tAlignType.TopLeft;
        }
        else if ( bLeftPrev && bTopNext )
        {
            result = tAlignType.TopRight;
        }
        else if ( bBottomPrev && bLeftNext )
        {
            result = tAlignType.BottomRight;
        }
        else if ( bRightPrev && bBottomNext )
        {
            result = tAlignType.BottomLeft;
        }
        else
        {
            result = tAlignType.InternalCorner;
        }
        return result;
    }

    /// <summary>
    /// Appends the index and corner type of each enabled vertex to two parallel lists. prev and
    /// next start at the last and second vertex and wrap, so vertex 0 pairs with the last point.
    /// </summary>
    private static void FindCornerVerts( List<Vector2> points, bool[] spawnFrom, ref List<int> availablePoints, ref List<tAlignType> alignTypes )
    {
        int prev = points.Count - 1;
        int next = 1;

        for ( int i = 0; i < points.Count; ++i )
        {
            if ( prev >= points.Count )
            {
                prev = 0;
            }
            if ( next >= points.Count )
            {
                next = 0;
            }

            tAlignType t = GetCornerType( points[prev], points[i], points[next] );
            if ( (int)t < spawnFrom.Length )
            {
                if ( spawnFrom[(int)t] )
                {
                    availablePoints.Add( i );
                    alignTypes.Add( t );
                }
            }

            ++next;
            ++prev;
        }
    }

    /// <summary>
    /// One-frame outline at z 0 in the rectangle's own coordinates, without the shape offset.
    /// </summary>
    private void DebugDrawRect( Rect rect, Color colour )
    {
        if ( Debug.isDebugBuild )
        {
            if ( m_debugRoomShape != null )
            {
                Debug.DrawLine( new Vector3( rect.xMin, rect.yMin, 0f ), new Vector3( rect.xMin, rect.yMax, 0f ), colour );
                Debug.DrawLine( new Vector3( rect.xMin, rect.yMax, 0f ), new Vector3( rect.xMax, rect.yMax, 0f ), colour );
                Debug.DrawLine( new Vector3( rect.xMax, rect.yMax, 0f ), new Vector3( rect.xMax, rect.yMin, 0f ), colour );
                Debug.DrawLine( new Vector3( rect.xMax, rect.yMin, 0f ), new Vector3( rect.xMin, rect.yMin, 0f ), colour );
            }
        }
    }

    private void DebugDrawRectGame( Rect rect, Color colour )
    {
        if ( Debug.isDebugBuild )
        {
            Debug.DrawLine( new Vector3( rect.xMin, rect.yMin, 0f ), new Vector3( rect.xMin, rect.yMax, 0f ), colour, 10f );
            Debug.DrawLine( new Vector3( rect.xMin, rect.yMax, 0f ), new Vector3( rect.xMax, rect.yMax, 0f ), colour, 10f );
            Debug.DrawLine( new Vector3( rect.xMax, rect.yMax, 0f ), new Vector3( rect.xMax, rect.yMin, 0f ), colour, 10f );
            Debug.DrawLine( new Vector3( rect.xMax, rect.yMin, 0f ), new Vector3( rect.xMin, rect.yMin, 0f ), colour, 10f );
        }
    }

    /// <summary>
    /// Returns a point offset by the shape's transform position, or Vector2.zero on failure; a null
    /// propRects skips the prop clearance pass.
    /// </summary>
    public Vector2 GetSpawnPosition( List<Rect> propRects, CollisionShape2D shape )
    {
        if ( m_spawnFrom.Length <= 0 || shape == null )
        {
            return Vector2.zero;
        }

        List<Vector2> points = shape.m_points;
        if ( points.Count <= 1 )
        {
            return Vector2.zero;
        }

        m_spawnFrom[0] = m_spawnFromTopLeft;
        m_spawnFrom[1] = m_spawnFromTopRight;
        m_spawnFrom[2] = m_spawnFromBottomLeft;
        m_spawnFrom[3] = m_spawnFromBottomRight;
        m_spawnFrom[4] = false;

        // find corners of poly and align directions
        List<int> availablePoints = new List<int>();
        List<tAlignType> alignTypes = new List<tAlignType>();
        FindCornerVerts( points, m_spawnFrom, ref availablePoints, ref alignTypes );

        if ( availablePoints.Count == 0 )
        {
            return Vector2.zero;
        }

        // random pick 1
        int availablePointIndex = UnityEngine.Random.Range( 0, availablePoints.Count );
        int pointIndex = availablePoints[availablePointIndex];
        tAlignType alignType = alignTypes[availablePointIndex];

        // create a rect from align direction, up to our first 2 walls
        Vector2 a = points[pointIndex];

        Rect rect = new Rect( 0f, 0f, 0f, 0f );
        // The bounding box of the previous and next vertices, with wraparound, is the starting
        // rectangle that MakeRectInWalls narrows.
        int indexB = ( pointIndex > 0 ) ? ( pointIndex - 1 ) : ( points.Count - 1 );
        int indexC = ( pointIndex < ( points.Count - 1 ) ) ? ( pointIndex + 1 ) : ( 0 );
        Vector2 b = points[indexB];
        Vector2 c = points[indexC];
        rect.xMin = Mathf.Min( b.x, c.x );
        rect.xMax = Mathf.Max( b.x, c.x );
        rect.yMin = Mathf.Min( b.y, c.y );
        rect.yMax = Mathf.Max( b.y, c.y );

        MakeRectInWalls( alignType, points, ref rect );

        if ( rect.width < 0f || rect.height < 0f )
        {
            return Vector2.zero;
        }

        // keep the minimum distance from the walls
        rect.xMin += m_distLeft.m_min;
        rect.xMax -= m_distRight.m_min;
        rect.yMin += m_distBottom.m_min;
        rect.yMax -= m_distTop.m_min;

        if ( rect.width < 0f || rect.height < 0f )
        {
            return Vector2.zero;
        }

        DebugDrawRect( rect, Color.yellow );

        // limit to max distance, if room is large
        switch ( alignType )
        {
            // Adding back the minimum recovers the wall side, so each capped edge ends Max from
            // it. Example: wall x 0, left min 2 and Max 10 give xMin 2 and xMax at most 10.
            case tAlignType.BottomLeft:
                {
                    rect.xMax = Mathf.Min( rect.xMax, rect.xMin - m_distLeft.m_min + m_distLeft.Max );
                    rect.yMax = Mathf.Min( rect.yMax, rect.yMin - m_distBottom.m_min + m_distBottom.Max );
                    break;
                }

            case tAlignType.BottomRight:
                {
                    rect.xMin = Mathf.Max( rect.xMin, rect.xMax + m_distRight.m_min - m_distRight.Max );
                    rect.yMax = Mathf.Min( rect.yMax, rect.yMin - m_distBottom.m_min + m_distBottom.Max );
                    break;
                }

            case tAlignType.TopLeft:
                {
                    rect.xMax = Mathf.Min( rect.xMax, rect.xMin - m_distLeft.m_min + m_distLeft.Max );
                    rect.yMin = Mathf.Max( rect.yMin, rect.yMax + m_distTop.m_min - m_distTop.Max );
                    break;
                }

            case tAlignType.TopRight:
                {
                    rect.xMin = Mathf.Max( rect.xMin, rect.xMax + m_distRight.m_min - m_distRight.Max );
                    rect.yMin = Mathf.Max( rect.yMin, rect.yMax + m_distTop.m_min - m_distTop.Max );
                    break;
                }
        }

        // A Max smaller than the matching minimum makes a capped side cross the other, caught
        // here.
        if ( rect.width < 0f || rect.height < 0f )
        {
            return Vector2.zero;
        }

        DebugDrawRect( rect, Color.green );

        // In debug mode the 60 extra samples below overwrite a, so the returned point is the last
        // of them.
        a = CalcPointInRect( shape, alignType, rect );
        if ( m_debugRoomShape != null )
        {
            for ( int i = 0; i < 60; ++i )
            {
                a = CalcPointInRect( shape, alignType, rect );
                Debug.DrawRay( a, Vector2.up, Color.cyan );
                Debug.DrawRay( a, Vector2.left, Color.cyan );
            }
        }

        // alternativeIndex persists across props and passes, so each search starts after the last
        // alternative tried.
        int alternativeIndex = 0;
        if ( propRects != null )
        {
            Vector2[] alternatives = new Vector2[4];
            Rect minRect = GetMinRect();

            // The final rectangle moved by the shape's position, the same space as a; alternatives
            // must fall strictly inside it.
            Rect absPropRect = rect;
            absPropRect.center = absPropRect.center + (Vector2)shape.transform.position;

            bool bStillFindingPos = true;
            // Up to 10 passes over all props; any overlap, even one fixed by an alternative,
            // forces another pass, and failing every pass returns Vector2.zero.
            for ( int i = 0; i < 10 && bStillFindingPos; ++i )
            {
                bStillFindingPos = false;
                foreach ( Rect p in propRects )
                {
                    minRect.center = a;

                    // if found rect collision, test new range again
                    if ( !CheckRectCollision( p, minRect, ref alternatives ) )
                    {
                        bStillFindingPos = true;

                        // find which alternative to use
                        bool bUsingAlternative = false;
                        // Tries each of the 4 alternatives at most once, rotating from
                        // alternativeIndex, and keeps the first inside absPropRect.
                        for ( int j = 0; j < 4 && !bUsingAlternative; ++j )
                        {
                            Vector2 alternative = alternatives[alternativeIndex];
                            if ( alternative.x > absPropRect.xMin && alternative.x < absPropRect.xMax
                                && alternative.y > absPropRect.yMin && alternative.y < absPropRect.yMax )
                            {
                                a = alternative;
                                bUsingAlternative = true;
                            }
                            ++alternativeIndex;
                            alternativeIndex = ( ( alternativeIndex < 4 ) ? alternativeIndex : 0 );
                        }

                        // if dont find one in the range, find new point completedly
                        if ( !bUsingAlternative )
                        {
                            // The fresh sample leaves the prop loop so the next pass rechecks
                            // every prop from the start.
                            a = CalcPointInRect( shape, alignType, rect );
                            break;
                        }
                    }
                }
            }

            if ( bStillFindingPos )
            {
                a = Vector2.zero;
            }
        }

        return a;
    }

    /// <summary>
    /// With weighting, each random value u becomes |corner - u^w|. Example: u 0.5 and weight 2 give
    /// 0.25 towards a 0 corner or 0.75 towards a 1 corner. The point is snapped before the shape
    /// offset is added.
    /// </summary>
    private Vector2 CalcPointInRect( CollisionShape2D shape, tAlignType alignType, Rect rect )
    {
        // pic a pos that is closer to the align type, left, bottom, ect
        float vx = UnityEngine.Random.value;
        float vy = UnityEngine.Random.value;
        if ( m_cornerWeight > 1 )
        {
            vx = Mathf.Abs( s_alignDirectionRelative[(int)alignType].x - Mathf.Pow( vx, m_cornerWeight ) );
            vy = Mathf.Abs( s_alignDirectionRelative[(int)alignType].y - Mathf.Pow( vy, m_cornerWeight ) );
        }

        return (Vector2)shape.transform.position + Utils.Snap( new Vector2( rect.xMin + rect.width * vx,
                                                                         rect.yMin + rect.height * vy ), m_snap );
    }

    /// <summary>
    /// Returns true when the rectangles are separated on an axis; touching edges count as overlap.
    /// On overlap, fills alternatives, which needs 4 entries, with centres for second 1 unit clear
    /// of first on the right, left, top and bottom. Example: first centred at x 0, widths 4 and 2
    /// give hw 3 and a right candidate at x 4.
    /// </summary>
    public bool CheckRectCollision( Rect first, Rect second, ref Vector2[] alternatives )
    {
        if ( first.xMin < second.xMin && first.xMax < second.xMin || first.xMin > second.xMax && first.xMax > second.xMax ||
             first.yMin < second.yMin && first.yMax < second.yMin || first.yMin > second.yMax && first.yMax > second.yMax )
        {
            return true;
        }


        float hw = ( first.width + second.width ) * 0.5f;
        float hh = ( first.height + second.height ) * 0.5f;

        alternatives[0].x = first.center.x + hw + 1f;
        alternatives[0].y = second.center.y;

        alternatives[1].x = first.center.x - hw - 1f;
        alternatives[1].y = second.center.y;

        alternatives[2].x = second.center.x;
        alternatives[2].y = first.center.y + hh + 1f;

        alternatives[3].x = second.center.x;
        alternatives[3].y = first.center.y - hh - 1f;

        return false;
    }

    private void Start()
    {
        // Disabling stops Update only; GetSpawnPosition stays callable from other code.
        if ( m_debugRoomShape == null )
        {
            enabled = false;
        }
    }

    private void Update()
    {
        if ( m_debugRoomShape != null )
        {
            // Up to 5 attempts per frame, stopping at the first non-zero result.
            for ( int i = 0; i < 5; ++i )
            {
                if ( GetSpawnPosition( null, m_debugRoomShape ) != Vector2.zero )
                {
                    break;
                }
            }
        }
    }
}
