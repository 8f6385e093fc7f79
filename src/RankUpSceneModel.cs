/*
 * Scene model carrying the zero-based rank that the rank-up scene shows one-based.
 */
using SceneManagement;

public class RankUpSceneModel : SceneModel
{
    public int rank;
}
