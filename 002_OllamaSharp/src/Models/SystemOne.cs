namespace OllamaSharp.Models;

// Types the serialization context lists that the client does not use; no shape of them is recorded.
public class SystemOneRequest;

public class SystemOneResponse;

public class SystemOneQuestion;

public class SystemOneChoiceQuestion;

public class SystemOneNoulQuestion;

public class SystemOneScoreQuestion;

public class SystemOneNoulCriteria;

public class SystemOneAnswer;

public class SystemOneChoiceAnswer;

public class SystemOneNoulAnswer;

public class SystemOneScoreAnswer;

public class SystemOneUsage;
