namespace MideMex.MidaLia.Localization;

public class MidaLiaResource
{
}
