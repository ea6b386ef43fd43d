namespace MideMex.MidaLia.SystemDictionaries.WorkFlows;

/// <summary>流程节点类型</summary>
public enum WorkFlowNodeType
{
    /// <summary>开始</summary>
    Start = 0,
    /// <summary>办理（审批）</summary>
    Normal = 1,
    /// <summary>结束</summary>
    End = 2
}
