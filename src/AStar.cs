/*
 * Runs an A* search over the node graph that AMap builds, between two arbitrary positions. init
 * sizes a node pool from the map's node count plus two extra slots, so set_map_path must have run
 * first. find_path puts the target in slot m_maxPoint and the start in slot m_maxPoint+1, each
 * attached to its nearest map node. It then keeps expanding the lowest-cost open node through
 * spread_node and spread_sub until the target slot is taken. The returned target node links back
 * through _prev, and get_path turns that chain into positions.
 */
using System;

using System.Collections.Generic;
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.EventSystems;

using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Search state for one graph node. _g is the distance travelled, _h is the straight distance to
/// the target, and _f is their sum.
/// </summary>
public class AStarNode
{
    public _PathNode _node;                // 맵에서 읽어들인 노드
    public Vector3 _pos;                   // 노드의 위치
    public int _index;                     // 노드의 인덱스
    public float _f;                    
    public float _g;
    public float _h;
    public _AStarState _state;
    public AStarNode _prev;
}

public class AStar : MonoBehaviour
{
    AStarNode[] m_pool;
    List<AStarNode> m_open;
    List<AStarNode> m_close;
    /// <summary>
    /// Maps each node index that may step straight onto the target slot to that slot's index.
    /// </summary>
    Dictionary<int, int> m_targetLink = new Dictionary<int, int>();

    Vector3 m_target;
    int m_maxPoint;

    public void init()
    {
        m_maxPoint = AMap.instance().m_aHeroPath.Length;
        m_pool = new AStarNode[m_maxPoint + 2];
    }

    public AStarNode find_path(Vector3 _start, Vector3 _target, bool _far = false)
    {
        // An identical start and target yield null, the same as an unreachable target.
        if(_start == _target)
        {
            return null;
        }

        // The lists are rebuilt on each call. Pool nodes keep old cost values until spread_sub
        // overwrites them on their first visit in this search.
        m_open = new List<AStarNode>();
        m_close = new List<AStarNode>();

        //새로운 플레이어의 목적지만을 갱신
        m_target = _target;

        AStarNode endNode = null;
        int iTargetIdx = m_maxPoint;
        AStarNode curNode = set_end_point(_start, _target, _far);
        if (curNode == null)
        {
            return null;
        }
        curNode._g = 0;
        curNode._h = Vector2.Distance(_start, m_target);
        curNode._f = curNode._h;
        curNode._state = _AStarState.Open;
        curNode._prev = null;
        
        while (curNode != null)
        {
            endNode = curNode; 

            // The search ends only when the target slot itself is taken from the open list, so the
            // returned node carries the full chain through _prev.
            if(iTargetIdx == curNode._index)
            {
                return endNode;
            }

            spread_node(curNode);
            //----------------------------
            if (m_open.Count == 0)
            {
                m_close.Clear();

                return null;
            }

            curNode._state = _AStarState.Close;
            m_close.Add(curNode);

            // The open list is sorted by descending _f, so its last entry has the lowest cost.
            curNode = m_open[m_open.Count - 1];
            m_open.Remove(curNode);
            //----------------------------
        }
        
        m_open.Clear();
        m_close.Clear();

        return curNode;
    }

    public void print_path(AStarNode _node)
    {
    }

    /// <summary>
    /// Counts the chain, then fills the array from the back so the result runs from the start
    /// position to the target. A chain of target, B, start becomes [start, B, target].
    /// </summary>
    public Vector3[] get_path(AStarNode _node)
    {
        int iCnt = 0;
        AStarNode tempNode = _node;
        while (tempNode != null)
        {
            iCnt++;
            tempNode = tempNode._prev;
        }

        Vector3[] ret = new Vector3[iCnt];

        int iIdx = iCnt-1;
        while (_node != null)
        {
            ret[iIdx] = _node._pos;
            _node = _node._prev;

            iIdx--;
        }

        return ret;
    }

    /// <summary>
    /// Builds the two extra nodes for this search and returns the start node. It returns null when
    /// either position lies more than 100 from the graph and _far is false.
    /// </summary>
    AStarNode set_end_point(Vector3 _start, Vector3 _target, bool _far = false)
    {
        //시작, 끝점을 갱신하고 있으므로 이전 시작, 끝의 노드의 상태를 풀로 초기화
        for (int i = 0; i < m_maxPoint; i++)
        {
            // Only the map slots are reset to Pool. The two extra slots are replaced with new
            // nodes below.
            if(m_pool[i] != null)
            {
                m_pool[i]._state = _AStarState.Pool;
            }
        }
        
        //이동할 타겟 해당 하는 노드와 타겟 링크 설정
        int endIdx = AMap.instance().get_available_hero_path(_target, _far);
        if (endIdx < 0)
            return null;

        // The target node takes the exact target position but uses the links of its nearest map
        // node.
        m_pool[m_maxPoint] = new AStarNode();
        m_pool[m_maxPoint]._node = AMap.instance().get_hero_point(endIdx);
        m_pool[m_maxPoint]._pos = _target;
        m_pool[m_maxPoint]._index = m_maxPoint;
        m_pool[m_maxPoint]._state = _AStarState.Pool;

        m_targetLink.Clear();
        for (int i = 0; i < m_pool[m_maxPoint]._node._links.Length; i++)
        {
            m_targetLink.Add(m_pool[m_maxPoint]._node._links[i], m_maxPoint);
        }
        // Dictionary.Add throws on a repeated key, so endIdx must not appear among its own links.
        m_targetLink.Add(endIdx, m_maxPoint);
        
        //현재 위치에 해당하는 노드
        int iIndex = m_maxPoint + 1;
        int iStart = AMap.instance().get_available_hero_path(_start, _far);
        if (iStart < 0)
            return null;

        // The start node is a copy of the nearest map node with that node's index appended, which
        // lets the search step from the exact start onto it. The map node's own links stay
        // untouched.
        m_pool[iIndex] = new AStarNode();
        _PathNode src = AMap.instance().get_hero_point(iStart);
        m_pool[iIndex]._node = default(_PathNode);
        m_pool[iIndex]._node._point = src._point;
        m_pool[iIndex]._node._links = new int[src._links.Length+1];
        for(int i = 0; i < src._links.Length; i++)
        {
            m_pool[iIndex]._node._links[i] = src._links[i];
        }
        m_pool[iIndex]._node._links[src._links.Length] = iStart;

        m_pool[iIndex]._pos = _start;
        m_pool[iIndex]._index = iIndex;
        m_pool[iIndex]._state = _AStarState.Open;

        return m_pool[iIndex];
    }

    /// <summary>
    /// Builds pool nodes lazily. The target slot is never null here because set_end_point fills it
    /// first.
    /// </summary>
    AStarNode get_node(int _index)
    {
        if(_index < 0)
        {
            return null;
        }

        if (m_pool[_index] == null)
        { 
            m_pool[_index] = new AStarNode();
            m_pool[_index]._node = AMap.instance().get_hero_point(_index);
            if(_index < m_maxPoint)
            {
                m_pool[_index]._pos = m_pool[_index]._node._point;
            }
            m_pool[_index]._index = _index;
            
        }

        return m_pool[_index];
    }

    void spread_node(AStarNode node)
    {
        for (int i = 0; i < node._node._links.Length; i++) {
            spread_sub(node, node._node._links[i]);
        }

        // Adds the edge into the target slot for a node that is the target's nearest node or one
        // of that node's links.
        if (m_targetLink.ContainsKey(node._index))
        {            
            spread_sub(node, m_maxPoint);
        }
    }

    void spread_sub(AStarNode _prev, int _index)
    {
        if (_prev == null)
            return;

        AStarNode pCurrNode = get_node(_index);
        if (pCurrNode == null)
            return;

        // 현재 위치에서 다음 이동 포인트로 가는 거리 추가하여 값을 넘김.
        float tG = _prev._g + Vector2.Distance(_prev._pos, pCurrNode._pos);

        // A node already seen takes a new parent only for a strictly shorter _g. The list is
        // re-sorted only while that node is still open.
        if (pCurrNode._state == _AStarState.Open || pCurrNode._state == _AStarState.Close)
        {
            if (pCurrNode._g > tG)
            {
                pCurrNode._g = tG;
                pCurrNode._f = pCurrNode._h + pCurrNode._g;
                pCurrNode._prev = _prev;

                //거리가 변경 되면 정렬을 시켜준다.
                if (pCurrNode._state == _AStarState.Open)
                {
                    m_open.Sort(delegate (AStarNode a, AStarNode b) {
                        if (a._f > b._f)
                            return -1;
                        else if (a._f < b._f)
                            return 1;
                        else
                            return 0;
                    });
                }
            }

            return;
        }
        
        // On a first visit the heuristic is the straight 2D distance to the target, and the node
        // joins the open list, which is kept in descending _f order.
        pCurrNode._prev = _prev;
        pCurrNode._g = tG;
        pCurrNode._h = Vector2.Distance(pCurrNode._pos, m_target);
        pCurrNode._f = tG + pCurrNode._h;
        pCurrNode._state = _AStarState.Open;

        m_open.Add(pCurrNode);
        m_open.Sort(delegate (AStarNode a, AStarNode b) {
            if (a._f > b._f)
                return -1;
            else if (a._f < b._f)
                return 1;
            else
                return 0;
        });
    }
}
