using System;

/// <summary>任务进度（SavePlayer.tasks）；字段尚无调用方。</summary>
[Serializable]
public class TaskInstance
{
}
