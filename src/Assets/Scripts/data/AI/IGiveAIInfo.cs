//what a unit shows the AI tracker
public interface IGiveAIInfo
{
    InputSource GetAI();
}
