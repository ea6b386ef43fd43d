namespace MideMex.MidaLia.SystemBase;

/// <summary>A DTO listed in order by its SortNo.</summary>
public interface ISortEntityDto
{
    int SortNo { get; set; }
}
