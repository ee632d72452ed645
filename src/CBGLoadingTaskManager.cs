/*
 * Queues background loading tasks keyed by filename and object type, shares one task between
 * repeated requests through a reference count, and moves a few queued tasks forward on each update
 * call. Immediate tasks are returned to the caller but never queued, so update never drives them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using Path = System.IO.Path;
using File = System.IO.File;
using Directory = System.IO.Directory;

public class CBGLoadingTaskManager
{
    private List<CBGLoadingTask> m_BGLoadingTasks = new List<CBGLoadingTask>();
    private int maxTasks = 1;
    public CBGLoadingTaskManager()
    {
    }

    public CBGLoadingTask AddTask(string filename, Type objectType, CBGLoadingTask.Priority priority)
    {
        // A queued task with the same filename and type is reused. A non-immediate request adds a
        // reference to it, while an immediate request returns it without counting.
        for(int i = 0; i < m_BGLoadingTasks.Count; i++)
        {
            if(m_BGLoadingTasks[i].m_filename == filename && m_BGLoadingTasks[i].m_objectType == objectType)
            {
                if(priority != CBGLoadingTask.Priority.Immediate)
                {
                    m_BGLoadingTasks[i].m_references += 1;
                }
                return m_BGLoadingTasks[i];
            }
        }
        
        CBGLoadingTask newTask = new CBGLoadingTask(filename, objectType, priority);

        // Immediate tasks are not stored, so each immediate request without a queued match creates
        // a new task.
        if(priority != CBGLoadingTask.Priority.Immediate)
        {
            m_BGLoadingTasks.Add(newTask);
        }

        return newTask;
    }

    public void update()
    {
        CBGLoadingTask currentTask = null;

        // Up to three still-loading tasks are updated per call; j walks the list, while i counts
        // only the tasks that were updated.
        int numTasksLeft = 3;

        for (int i = 0, j = 0; j < m_BGLoadingTasks.Count && i < numTasksLeft; j++)
        {
            currentTask = m_BGLoadingTasks[j];

            switch(currentTask.m_LoadingStage)
            {
            // Every removal returns at once, so at most one task leaves the list per call, and the
            // loop never continues over a list that has shifted.
            case CBGLoadingTask.LoadingStage.CompleteFailed:
                m_BGLoadingTasks.Remove(currentTask);
                return;
            case CBGLoadingTask.LoadingStage.CompleteSuccess:
                // A finished task stays queued while any reference is still counted.
                if(currentTask.m_references <= 0)
                {
                    m_BGLoadingTasks.Remove(currentTask);
                    return;
                }
                break;
            default:
                // A true result from the task's own update means it is done, so it is dropped.
                if(currentTask.update() == true)
                {
                    m_BGLoadingTasks.Remove(currentTask);
                    return;
                }

                i++;
                break;
            }
        }
    }
};
