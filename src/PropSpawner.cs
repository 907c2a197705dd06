/*
 * Candle altar that lets a dead non-hero player return as a monster a limited number of times.
 * Initialise sets the allowance and lights one candle per spawn, and the range flag from
 * OnPlayerCanAction drives the Activate and Deactivate states. OnAction starts a coroutine that
 * despawns the player and flashes a four-frame roulette of monster sprites. If the player still
 * qualifies, it then uses up a candle, enters Action and spawns the monster prefab with the
 * player's data. m_spawning blocks new actions while the coroutine runs, and re-entering Inactive
 * with nothing left queues Deplete.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PropSpawner : Prop
{
    [SerializeField] private exSpriteAnimation[] m_candles;
    [SerializeField] private exSprite m_spawnEffectSprite;

    public int NumSpawnsMax
    {
        get
        {
            return m_candles.Length;
        }
    }

    public int NumSpawnsInitial
	{
		get
		{
            return m_numSpawnsInitial;
		}
	}

	public int NumSpawnsRemaining
	{
		get
		{
            return m_numSpawnsInitial - m_numSpawnsUsed;
		}
	}

    public int NumSpawnsUsed
    {
        get
        {
            return m_numSpawnsUsed;
        }
    }

    private int m_numSpawnsInitial;
    private int m_numSpawnsUsed;
	private AnimStateMachine m_states;
	private bool m_actionPossible;
    private bool m_spawning;

    public void Initialise(int numSpawns)
    {
        // Capped at the candle count; e.g. 4 candles and 6 requested gives 4, and candles beyond
        // the allowance keep their current animation.
        m_numSpawnsInitial = Mathf.Min(NumSpawnsMax, numSpawns);
        m_numSpawnsUsed = 0;
        for(int i = 0; i < NumSpawnsMax; ++i)
        {
            // One candle is lit for each spawn allowed.
            if(i < m_numSpawnsInitial)
            {
                m_candles[i].Play( "CandleLit" );
            }
        }
    }

    public bool CanSpawn()
    {
        return (NumSpawnsRemaining > 0);
    }
	
	public override bool GetCanAction(PlayerData actioner, bool altButton)
    {
	    if(altButton){ return false; }
        // Only players who are not alive can use the spawner, and only in the current room with
        // spawns left.
        if(actioner.IsAlive){ return false; }
        if(NumSpawnsRemaining <= 0){ return false; }
		if(!IsCurrentRoom()){ return false; }
        
        return true;
	}

    public override bool OnPlayerCanAction(PlayerData actioner, bool altButton)
    {
        if(GetCanAction(actioner, altButton))
        {
		    m_actionPossible = true;
		    return true;
	    }
        return false;
    }

	public override bool OnAction(Player actioner, bool altButton)
    {
        // Blocks a second roulette from starting while one is running.
        if(m_spawning){ return false; }

		bool handledAction = false;
        if(OnPlayerCanAction(actioner.GetPlayerData(), altButton))
        {
            handledAction = TrySpawnMonster(actioner);
		}
		return handledAction;
	}
	
    private void Start() 
    {
        m_states = GetComponent<AnimStateMachine>();
        m_states.SetDelegateUpdateState( OnUpdateState );
        m_states.SetDelegateOnEnterState( OnEnterState );
        m_states.SetDelegateOnExitState( OnExitState );
	}

    void OnUpdateState(int stateId, string stateName)
    {
        if(stateName == "Inactive")
        {
            if(m_actionPossible){ m_states.SetState( "Activate" ); }
        }
        else if(stateName == "Active")
        {
            if(!m_actionPossible){ m_states.SetState( "Deactivate" ); }
        }

		m_actionPossible = false;
    }

    void OnEnterState(int oldStateId, string oldStateName)
    {
        if(m_states.GetStateName() == "Inactive")
        {
            // Deplete is queued only on a real change into Inactive, not when the state is
            // re-entered from itself.
            if(oldStateId != m_states.GetState())
            {
                if(NumSpawnsRemaining <= 0)
                {
                    m_states.QueueState("Deplete");
                }
            }
        }
    }

    void OnExitState(int newStateId, string newStateName)
    {
    }

    private void PlayAnimOnRandomCandle(string animNameOld, string animNameNew)
    {
        // Starts at a random candle and walks forward, wrapping to 0, so the first candle found
        // playing the old animation switches; if none is playing it, nothing changes.
        int candleIdx = Random.Range(0, NumSpawnsMax);
        for(int i = 0; i < NumSpawnsMax; ++i)
        {
            if(m_candles[candleIdx].IsPlaying(animNameOld))
            {
                m_candles[candleIdx].Play( animNameNew );
                break;
            }
            ++candleIdx;
            if(candleIdx >= NumSpawnsMax) {candleIdx = 0;}
        }
    }

    private void PlayAnimOnAllCandles(string animNameOld, string animNameNew)
    {
        for(int i = 0; i < NumSpawnsMax; ++i)
        {
            if(m_candles[i].IsPlaying(animNameOld))
            {
                m_candles[i].Play( animNameNew );
            }
        }
    }

    private bool TrySpawnMonster(Player player)
    {
        PlayerData playerData = player.GetPlayerData();
        // Heroes can pass GetCanAction but are refused here, so only dead non-hero players spawn.
        if(!playerData.IsHero && !playerData.IsAlive)
        {
            StartCoroutine(CoroutineSpawnMonsterFromSpawner(player, playerData));
            return true;
        }

        return false;
    }

    private bool CanStillSpawn(PlayerData data)
    {
        // The player must still be dead, active and without a game object; anything else aborts
        // the spawn.
        return (data != null && !data.IsAlive && data.IsActive && data.GameObject == null);
    }

    private IEnumerator CoroutineSpawnMonsterFromSpawner(Player player, PlayerData data)
    {
        m_spawning = true;
        Vector3 pos = transform.position;
        pos.z = 0;

        // Activate player at spawner
        player.transform.position = pos;
        // Facing is read before the despawn so the roulette sprite can be mirrored to match.
        bool flip = player.transform.localScale.x < 0;

        // Despawn player immediately - will be spawning monster instead
        ExtentionsMethodsPool.Despawn(player.gameObject);

        // The roulette reads the first three entries, so this array needs at least three.
        PlayerMonsterData[] monsterData = data.GameData.GetMonsterData();
        GameObject monsterPrefab = data.GameData.FindMonsterToSpawn();
        // With no prefab the player is already despawned and no spawn is used.
        if(monsterPrefab == null){ m_spawning = false; yield break; }

        const int rouletteCount = 4;

        int monsterSpriteId = 0;
        // Finds the prefab among the first three entries, stopping at 3 if none match. Subtracting
        // 3 and wrapping by 3 sets the roulette start. A match at 2 gives start 2, and the four
        // frames show 2, 0, 1, 2.
        while(monsterSpriteId < 3 && monsterData[monsterSpriteId].GetPrefab() != monsterPrefab)
        {
            ++monsterSpriteId;
        } 
        monsterSpriteId -= (rouletteCount - 1);
        while(monsterSpriteId < 0){ monsterSpriteId += 3; }

        for(int i = 0; i < rouletteCount; ++i)
        {
            exSprite monsterSprite = monsterData[ monsterSpriteId % 3 ].GetPrefab().GetComponent<exSprite>();
            m_spawnEffectSprite.transform.position = pos;
            m_spawnEffectSprite.transform.localScale = new Vector3((flip ? -1 : 1),1,1);
            m_spawnEffectSprite.SetSprite( monsterSprite.atlas, monsterSprite.index );
            m_spawnEffectSprite.renderer.material = monsterSprite.renderer.sharedMaterial;
            m_spawnEffectSprite.offset = monsterSprite.offset;
            m_spawnEffectSprite.gameObject.SetActive( true );

            ++monsterSpriteId;

            // Mathf.Lerp clamps its factor, so each frame waits between 0.08 and 0.10 seconds.
            yield return Wait.WaitForTime( this, Mathf.Lerp(0.08f, 0.10f, Utils.EaseCubic((float)i / (float)rouletteCount)) );
            
            // Checked after each frame so the roulette stops early once the player no longer
            // qualifies.
            if(!CanStillSpawn(data))
            {
                break;
            }
        }
        m_spawnEffectSprite.gameObject.SetActive(false);

        // An abort here leaves the spawn count unchanged and clears m_spawning.
        if(!CanStillSpawn(data))
        {
            m_spawning = false;
            yield break;
        }

        // The count rises before the state change, so NumSpawnsRemaining is already lower when a
        // later Inactive entry tests it.
        m_numSpawnsUsed += 1;

        m_states.SetState("Action");
        this.PlayAnimOnRandomCandle("CandleLit", "CandleUse");

        // Spawn new monster
        GameObject newPlayerObj = ExtentionsMethodsPool.Spawn(monsterPrefab, pos, Quaternion.identity);
        Player newPlayer = newPlayerObj.GetComponent<Player>();
        newPlayer.InitAsPlayer(data);
        m_spawning = false;
    }
}
