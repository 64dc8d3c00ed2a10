/*
 * Runs a networked task lifecycle of trigger, start, cancel and finish. Each server-side method
 * updates state, fires its server event, may toggle the activation area, then sends a ClientRpc
 * that fires the matching client event on each client. Trigger sets the task active and shows the
 * area, start hides it, cancel shows it again, and finish marks the task inactive. Cancel and
 * finish clear their side's events after firing them, so subscribers must register again for each
 * run.
 */
using Unity.Netcode;
using UnityEngine;

public abstract class TaskBase : NetworkBehaviour
{
    /// <summary>
    /// Hidden at spawn and on start, shown on trigger and cancel; finish leaves it as it is.
    /// </summary>
    [SerializeField] private GameObject _activationArea;
    
    public System.Action OnClientTaskStarted;
    public System.Action OnClientTaskFinished;
    public System.Action OnClientTaskCancelled;
    public System.Action OnServerTaskStarted;
    public System.Action OnServerTaskFinished;
    public System.Action OnServerTaskCancelled;

    /// <summary>
    /// Only TriggerTaskServer sets this true and only FinishTask sets it false; start and cancel
    /// leave it unchanged.
    /// </summary>
    public bool IsTaskActive { get; private set; }
    public abstract string AnimationTriggerName { get; }
    public abstract string InputActionMapName { get; }

    public override void OnNetworkSpawn()
    {
        _activationArea.gameObject.SetActive(false);
    }

    public virtual void StartTask()
    {
        Debug.Log("Starting task on server.");
        
        // A call outside the server logs and returns before any event fires or RPC is sent.
        if (!IsServer)
        {
            Debug.LogError($"{System.Reflection.MethodBase.GetCurrentMethod().Name} was called on not server");
            return;
        }
        
        OnServerTaskStarted?.Invoke();
        _activationArea.SetActive(false);
        
        StartTaskClientRpc();
    }
    
    [ClientRpc]
    public virtual void StartTaskClientRpc()
    {
        // Skips the work when no network session is listening, for example while shutting down.
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        
        Debug.Log("Starting task on client.");
        OnClientTaskStarted?.Invoke();
    }
    
    public virtual void CancelTask()
    {
        Debug.Log("Cancelling task on server.");
        
        OnServerTaskCancelled?.Invoke();
        // Listeners for this run are notified first, then removed.
        ClearServerCallbacks();
        _activationArea.SetActive(true);
        
        CancelTaskClientRpc();
    }

    [ClientRpc]
    public virtual void CancelTaskClientRpc()
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        
        Debug.Log("Cancelling task on client.");
        OnClientTaskCancelled?.Invoke();
        ClearClientCallbacks();
    }

    public virtual void FinishTask()
    {
        Debug.Log("Finishing task on server.");
        
        IsTaskActive = false;
        OnServerTaskFinished?.Invoke();
        ClearServerCallbacks();
        
        FinishTaskClientRpc();
    }

    [ClientRpc]
    public virtual void FinishTaskClientRpc()
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }

        Debug.Log("Finishing task on client.");
        OnClientTaskFinished?.Invoke();
        ClearClientCallbacks();
    }

    public virtual void TriggerTaskServer()
    {
        Debug.Log("Triggering task on server.");
        
        TriggerTaskClientRpc();
        IsTaskActive = true;
        _activationArea.SetActive(true);
    }

    /// <summary>
    /// Subclass hook that runs on each client through TriggerTaskClientRpc; the base version only
    /// logs.
    /// </summary>
    public virtual void TriggerTaskClient()
    {
        Debug.Log("Triggering task on client.");
    }

    [ClientRpc]
    private void TriggerTaskClientRpc()
    {
        if (NetworkManager == null || !NetworkManager.IsListening)
        {
            return;
        }
        
        TriggerTaskClient();
    }

    private void ClearClientCallbacks()
    {
        Debug.Log("Clearing task callbacks on client.");
        
        OnClientTaskStarted = null;
        OnClientTaskCancelled = null;
        OnClientTaskFinished = null;
    }

    private void ClearServerCallbacks()
    {
        Debug.Log("Clearing task callbacks on server.");
        
        OnServerTaskStarted = null;
        OnServerTaskCancelled = null;
        OnServerTaskFinished = null;
    }
}
