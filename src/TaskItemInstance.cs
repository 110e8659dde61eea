using System;

/// <summary>任务道具（SavePlayer.taskItems）；字段尚无调用方。</summary>
[Serializable]
public class TaskItemInstance
{
}
