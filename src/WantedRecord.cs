using System;

/// <summary>通缉记录（SavePlayer.wantedRecords）；字段尚无调用方。</summary>
[Serializable]
public class WantedRecord
{
}
