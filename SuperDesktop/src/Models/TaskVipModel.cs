/*
 * Declares an empty model class that holds no data or behaviour.
 */
namespace SuperDesktop.Models;

public class TaskVipModel
{
    
}
