namespace MideMex.MidaLia.SystemBase;

/// <summary>An entity kept in order by its SortNo.</summary>
public interface ISortEntity
{
    int SortNo { get; set; }
}
