/// <summary>
/// Shared named values for block materials and shapes, the four headings, and the runner's, game's
/// and death states; member order fixes each one's underlying integer, starting at zero.
/// </summary>
public enum BlockMaterial { temple, stone, stoneBridge, wood }

public enum BlockType {
    road, gap, leftEdge, rightEdge, leftWoodFoot, rightWoodFoot, woodFoot, stoneFoot, head, spinCut,
    left, right, T, boxOnWood, stoneArchway, templeToWood, templeToStoneBridge, woodToTemple, stoneBridgeToTemple
}

/// <summary>
/// The four headings; none is the "no input" value.
/// </summary>
public enum BlockDirection { north, east, south, west, none }

public enum RunnerStatus { run, jump, slide }

public enum GameStatus { ready, running, pause, resume, toOver, over }

public enum DeadType { none, stumble, turnWater, edge, foot, cut, head, gapWater }
