/*
 * Builds a scaled graph of path points from a scene hierarchy and answers nearest-point queries
 * against it for movement code. set_map_path must run first. It fills m_aPath with one Transform
 * array per route group, and it fills m_aHeroPath with a flat node list whose indices match the
 * m_index stamped on every PathLink. The lookup methods measure a position against the nearest
 * point and against the lines to that point's neighbours, and reject anything farther than 100
 * units. A single shared instance is created on demand and cleared when its object is destroyed.
 */
using UnityEngine;

public class AMap : MonoBehaviour
{
    /// <summary>
    /// Flat node list over all imgBG and heroPath points. A node's array index equals its
    /// PathLink.m_index, and its _links hold those same indices.
    /// </summary>
    [HideInInspector] public _PathNode[] m_aHeroPath = null;
    [HideInInspector] public _Path[] m_aPath = null;

    static AMap s_instance = null;
    /// <summary>
    /// Creates a new GameObject holding the component on the first call, or after the previous one
    /// was destroyed.
    /// </summary>
    public static AMap instance()
    {
        if (null == s_instance)
        {
            GameObject obj = new GameObject();
            obj.name = "AMap";
            s_instance = obj.AddComponent(typeof(AMap)) as AMap;
        }

        return s_instance;
    }

    void OnDestroy()
    {
        s_instance = null;
    }

    /// <summary>
    /// The index is used as is, so it must be inside the node list, such as a non-negative result
    /// of get_available_hero_path.
    /// </summary>
    public _PathNode get_hero_point(int index)
    {
        return m_aHeroPath[index];
    }

    public Transform[] get_path_points(int index)
    {
        // An index past the end falls back to the last group's points.
        if (index >= m_aPath.Length)
        {
            return m_aPath[m_aPath.Length - 1]._points;
        }

        return m_aPath[index]._points;
    }

    public int max_path()
    {
        if (m_aPath == null)
            return 0;

        return m_aPath.Length;
    }

    /// <summary>
    /// Expects _rootBG to have children named imgBG and heroPath, each holding groups whose
    /// children carry a PathLink.
    /// </summary>
    public void set_map_path(Transform _rootBG)
    {
        int iPathCnt = 0;
        int iPathIdx = 0;

        Transform root = _rootBG.Find("imgBG");
        m_aPath = new _Path[root.childCount];

        // The first pass stamps a running m_index on every point, imgBG groups before heroPath
        // groups. With three points in group 0 and two in group 1, they get 0-2 and 3-4.
        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = root.GetChild(i);
            m_aPath[i]._points = new Transform[child.childCount];

            for (int j = 0; j < child.childCount; j++)
            {
                Transform clild2 = child.GetChild(j);
                PathLink link = clild2.GetComponent<PathLink>();
                link.m_index = iPathIdx++;
                m_aPath[i]._points[j] = clild2;
            }

            iPathCnt += child.childCount;
        }

        // heroPath points are numbered and counted here but are not added to m_aPath.
        Transform _rootHeroPath = _rootBG.Find("heroPath");

        for (int i = 0; i < _rootHeroPath.childCount; i++)
        {
            Transform child = _rootHeroPath.GetChild(i);

            for (int j = 0; j < child.childCount; j++)
            {
                Transform clild2 = child.GetChild(j);
                PathLink link = clild2.GetComponent<PathLink>();
                link.m_index = iPathIdx++;
            }

            iPathCnt += child.childCount;
        }

        // The second pass walks the same order, so slot iIndex matches each point's m_index. It
        // runs separately because an m_to target later in the order has no index until the first
        // pass finishes.
        m_aHeroPath = new _PathNode[iPathCnt];
        int iIndex = 0;
        for (int i = 0; i < root.childCount; i++)
        {
            Transform child = root.GetChild(i);

            for (int j = 0; j < child.childCount; j++)
            {
                Transform clild2 = child.GetChild(j);
                // Positions are scaled by 1.25, the same factor the distance queries use, so (100,
                // 40) is stored as (125, 50).
                m_aHeroPath[iIndex]._point = clild2.localPosition * 1.25f;
                PathLink link = clild2.GetComponent<PathLink>();
                m_aHeroPath[iIndex]._links = new int[link.m_to.Length];
                for (int k = 0; k < link.m_to.Length; k++)
                {
                    // Every linked Transform must carry a PathLink.
                    m_aHeroPath[iIndex]._links[k] = link.m_to[k].GetComponent<PathLink>().m_index;
                }

                iIndex++;
            }
        }

        for (int i = 0; i < _rootHeroPath.childCount; i++)
        {
            Transform child = _rootHeroPath.GetChild(i);

            for (int j = 0; j < child.childCount; j++)
            {
                Transform clild2 = child.GetChild(j);
                m_aHeroPath[iIndex]._point = clild2.localPosition * 1.25f;
                PathLink link = clild2.GetComponent<PathLink>();
                m_aHeroPath[iIndex]._links = new int[link.m_to.Length];
                for (int k = 0; k < link.m_to.Length; k++)
                {
                    m_aHeroPath[iIndex]._links[k] = link.m_to[k].GetComponent<PathLink>().m_index;
                }

                iIndex++;
            }
        }
    }
    /// <summary>
    /// Foot of the perpendicular from vO onto the line through vA and vB, found from
    /// slope-intercept forms. For A(0,0), B(2,2) and O(2,0): slopes 1 and -1, intercepts 0 and 2,
    /// giving x = 2/2 = 1 and the point (1,1). A vertical or horizontal line has no such slope,
    /// so its foot is taken straight across.
    /// </summary>
    public Vector2 get_intersect_point(Vector2 vA, Vector2 vB, Vector2 vO)
    {
        Vector2 vResult = Vector2.zero;

        float dx = vB.x - vA.x;
        float dy = vB.y - vA.y;
        if (dx == 0)
            return new Vector2(vA.x, vO.y);
        if (dy == 0)
            return new Vector2(vO.x, vA.y);
        float aSlop = dy / dx;
        float bSlop = -dx / dy;
        float aB = vA.y - (aSlop * vA.x);
        float bB = vO.y - (bSlop * vO.x);
        float tSlop = aSlop - bSlop;
        float tConst = aB - bB;

        // x solves aSlop*x + aB = bSlop*x + bB, where the line crosses its perpendicular through
        // vO.
        vResult.x = -tConst / tSlop;
        vResult.y = aSlop * (-tConst / tSlop) + aB;

        return vResult;
    }
    /// <summary>
    /// Returns the index of the nearest point within its group and writes the group to idxGroup, or
    /// returns -1 when out of range. For points (0,0), (200,0) and pos (50,80), the nearest point
    /// is index 0 at about 94. The line to the next point is 80 away, and 80 passes the 100 limit.
    /// </summary>
    public int get_available_path(Vector3 pos, ref int idxGroup)
    {
        float fDist = 1000000;
        idxGroup = -1;
        int mapIdx = -1;
        int max_path = this.max_path();
        for (int k = 0; k < max_path; k++)
        {
            for (int i = 0; i < m_aPath[k]._points.Length; i++)
            {
                float f = Vector2.Distance(pos, m_aPath[k]._points[i].localPosition * 1.25f);
                if (fDist > f)
                {
                    fDist = f;
                    idxGroup = k;
                    mapIdx = i;
                }
            }
        }

        float tDist = fDist;

        // The perpendicular foot lies on the infinite line through the two points, so a position
        // beyond a segment's end can still measure close.
        if (mapIdx > 0)
        {
            tDist = Vector2.Distance(pos, get_intersect_point(m_aPath[idxGroup]._points[mapIdx].localPosition * 1.25f, 
                m_aPath[idxGroup]._points[mapIdx - 1].localPosition * 1.25f, pos));
        }

        float tDist2 = fDist;
        if (m_aPath[idxGroup]._points.Length - 1 > mapIdx)
        {
            tDist2 = Vector2.Distance(pos, get_intersect_point(m_aPath[idxGroup]._points[mapIdx].localPosition * 1.25f,
                m_aPath[idxGroup]._points[mapIdx + 1].localPosition * 1.25f, pos));
        }

        fDist = tDist;
        if (tDist > tDist2)
        {
            fDist = tDist2;
        }

        // Only the smaller of the two line distances is checked against 100.
        if (fDist > 100)
        {
            return -1;
        }

        return mapIdx;
    }

    /// <summary>
    /// Runs the same test over the flat node list. Here the neighbours idx-1 and idx+1 are array
    /// neighbours and may belong to another group. _far skips the 100 limit, and a null or empty
    /// list gives -1.
    /// </summary>
    public int get_available_hero_path(Vector3 pos, bool _far = false)
    {
        if (m_aHeroPath == null)
            return -1;

        int idx = -1;
        float fDist = 1000000;
        int maxLoop = m_aHeroPath.Length;

        for (int i = 0; i < maxLoop; i++)
        {
            float f = Vector2.Distance(pos, m_aHeroPath[i]._point);
            if (fDist > f)
            {
                fDist = f;
                idx = i;
            }
        }

        float tDist = fDist;
        if (idx > 0)
        {
            tDist = Vector2.Distance(pos, get_intersect_point(m_aHeroPath[idx]._point, m_aHeroPath[idx - 1]._point, pos));
        }

        float tDist2 = fDist;
        if (maxLoop - 1 > idx)
        {
            tDist2 = Vector2.Distance(pos, get_intersect_point(m_aHeroPath[idx]._point, m_aHeroPath[idx + 1]._point, pos));
        }

        fDist = tDist;
        if (tDist > tDist2)
        {
            fDist = tDist2;
        }

        if ((false == _far) && (fDist > 100))
        {
            return -1;
        }

        return idx;
    }
}
