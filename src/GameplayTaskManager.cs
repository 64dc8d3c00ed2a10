/*
 * Randomly starts task stations: Start gathers the TaskBase of each object tagged "Task", and
 * Update, once the cooldown has run, rolls a chance every frame to trigger one random station.
 */
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class GameplayTaskManager : NetworkBehaviour
{
    List<TaskBase> taskStations;
    const float _TASK_SPAWN_COOLDOWN = 5;
    float _timeSinceLastTask = 0;
    const float _TASK_PROBABILITY = 0.5f;

    System.Random _randomGen;
    private void Start()
    {
        var taskStationsObj = GameObject.FindGameObjectsWithTag("Task");
        taskStations = new List<TaskBase>();

        _randomGen = new System.Random(System.DateTime.Now.Millisecond);

        foreach (var station in taskStationsObj)
        {
            taskStations.Add(station.GetComponent<TaskBase>());
        }
    }

    private void Update()
    {
        // Unscaled time keeps the cooldown counting even when Time.timeScale is changed.
        _timeSinceLastTask += Time.unscaledDeltaTime;

        if (_timeSinceLastTask >= _TASK_SPAWN_COOLDOWN && _randomGen.NextDouble() < _TASK_PROBABILITY)
        {
            int idx = _randomGen.Next(taskStations.Count);

            if (!taskStations[idx].IsTaskActive)
            {
                taskStations[idx].TriggerTaskServer();
            }

            // The timer resets even when the picked station was already active, so a busy pick
            // still costs a full 5-second wait.
            _timeSinceLastTask = 0;
        }
    }
}
