/*
 * Plays a frame-by-frame sprite animation on the object's UI Image or, if it has none, its
 * SpriteRenderer. Awake loads the sprites under a Resources path and checks whether their pivots
 * differ. OnEnable registers the instance in a shared list and starts _init, which waits a frame,
 * finds the renderer and may call trigger_ani. trigger_ani runs co_trigger_ani, which swaps
 * sprites every m_fCurDelay seconds and fades out when the frames end or after stop. Speed changes
 * rescale that delay, either for one instance or for every enabled instance through the static
 * list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class AtlasAnimator : MonoBehaviour
{
    #region [data]
    /// <summary>
    /// Holds enabled instances only: each is added in OnEnable and removed in OnDisable, so
    /// set_update_speed reaches just those.
    /// </summary>
    public static List<AtlasAnimator> s_listAnims = new List<AtlasAnimator>();
    public string m_strAtlasPathName;       // file naming must be [*_숫자.png|jpg|tag]
    public float m_fDelay = 0.2f;           // frame-to-frame delay
    public bool m_bPlayOnAwake = true;
    public bool m_isLoop = true;

    private Sprite[] m_arrSprites;
    private Image m_imgPic;
    private SpriteRenderer m_sprPic;

    private int m_idxCurrent;
    private bool m_bQuitAni;

    /// <summary>
    /// DOTween id shared by all of this instance's fades, so OnDestroy can kill them in one call.
    /// </summary>
    private int m_tagTween;
    private float m_fCurDelay;

    private bool m_isApplyPivot;
    #endregion

    // init
    private void Awake()
    {
        m_tagTween = KgGameLogic.generate_tween_tag();
        m_fCurDelay = m_fDelay;

        // start get textures
        m_arrSprites = Resources.LoadAll<Sprite>(m_strAtlasPathName);

        // get and apply each pivots if it is different
        for( int i=1; i<m_arrSprites.Length; ++i )
        {
            if( !m_arrSprites[ 0 ].pivot.Equals(m_arrSprites[ i ].pivot) )
            {
                m_isApplyPivot = true;
                break;
            }
        }
    }

    private void OnDestroy()
    {
        DOTween.Kill( m_tagTween );
    }

    #region [execute]

    public void OnEnable()
    {
        s_listAnims.Add(this);
        StartCoroutine( _init() );
    }

    public void OnDisable()
    {
        s_listAnims.Remove(this);
    }

    public void set_speed(float speed)
    {
        // Divides the base delay, not the current one, so repeated calls don't compound: 0.2 s at
        // speed 2 gives 0.1 s, and speed 0 gives infinity.
        m_fCurDelay = m_fDelay / speed;
    }

    public static void set_update_speed(float speed)
    {
        for (int i = 0; i < s_listAnims.Count; i++)
        {
            s_listAnims[i].set_speed(speed);
        }
    }


    // seperated by function
    private IEnumerator _init()
    {
        // the object should be activated first.
        // must be delay for 1 frame
        yield return null;

        // UGUI Image or sprite renderer
        m_imgPic = gameObject.GetComponent<Image>();
        if( null == m_imgPic )
        {
            m_sprPic = gameObject.GetComponent<SpriteRenderer>();
        }

        if( m_bPlayOnAwake )
        {
            trigger_ani( m_isLoop );
        }
    }

    /// <summary>
    /// Resets the frame index and quit flag, and sets the renderer back to opaque white, which
    /// undoes an earlier fade.
    /// </summary>
    public void trigger_ani( bool isLoop = false)
    {
        // set parameters
        m_idxCurrent = 0;
        m_bQuitAni = false;
        m_isLoop = isLoop;

        // update show
        if ( null != m_imgPic )
        {
            m_imgPic.enabled = true;
            m_imgPic.color = Color.white;
        }
        else if ( null != m_sprPic )
        {
            m_sprPic.enabled = true;
            m_sprPic.color = Color.white;
        }

        // do co
        StartCoroutine( co_trigger_ani() );
    }

    /// <summary>
    /// The fade lasts 0.3 s while frames keep advancing; the quit flag is set only when the fade
    /// completes, and co_trigger_ani then hides the renderer and ends.
    /// </summary>
    public void stop()
    {
        // to fade out
        if ( null != m_imgPic )
        {
            m_imgPic.DOFade(0, 0.3f).SetId(m_tagTween).OnComplete( () => { m_bQuitAni = true; } );
        }
        else
        {
            m_sprPic.DOFade(0, 0.3f).SetId(m_tagTween).OnComplete(()=> { m_bQuitAni = true; } );
        }

    }

    private IEnumerator co_trigger_ani()
    {
        while (true)
        {
            // update sprite image
            if ( m_bQuitAni )
            {

                if ( null != m_imgPic )
                {
                    m_imgPic.enabled = false;
                }
                else
                {
                    m_sprPic.enabled = false;
                }

                yield break;
            }

            if ( null != m_imgPic )
            {
                m_imgPic.sprite = m_arrSprites[ m_idxCurrent ];

                // Sprites have differing pivots, so the image is resized to each sprite and its
                // pixel pivot is turned into a normalized one: pivot (32,16) on a 64x64 rect gives
                // (0.5, 0.25).
                if( m_isApplyPivot )
                {
                    m_imgPic.SetNativeSize();
                    m_imgPic.rectTransform.pivot = new Vector2( m_imgPic.sprite.pivot.x / m_imgPic.sprite.textureRect.width,
                                                                m_imgPic.sprite.pivot.y / m_imgPic.sprite.textureRect.height );
                }
            }
            else
            {
                m_sprPic.sprite = m_arrSprites[ m_idxCurrent ];
            }

            // sum up and set order
            ++m_idxCurrent;
            // With three sprites, a looping run wraps index 3 back to 0. A single run breaks right
            // after showing the last frame, without waiting, and fades out.
            if ( m_idxCurrent >= m_arrSprites.Length)
            {
                if( m_isLoop )
                {
                    m_idxCurrent %= m_arrSprites.Length;
                }
                else
                {
                    break;
                }
            }

            // re-checking delay
            while (m_fCurDelay >= 10)
            {
                yield return null;
            }

            // delay
            yield return new WaitForSeconds(m_fCurDelay);

        }

        // make to not-showed
        if( null != m_imgPic )
        {
            m_imgPic.DOFade(0, 0.3f).SetId(m_tagTween).OnComplete( ()=> { m_imgPic.enabled = false; } );
        }
        else
        {
            m_sprPic.DOFade(0,0.3f).SetId(m_tagTween).OnComplete(()=> { m_sprPic.enabled = false; } );
        }
    }

    #endregion
}
