#!/usr/bin/env python3
"""Stand-in for a local Ollama LLM server (POST /api/chat), Python standard library only.

Answers are computed from the messages it is sent:
- a request that offers tools and ends with a user message gets a call of the first tool, its
  arguments taken from the user's text;
- a request whose last message is a tool result gets an answer that quotes that result;
- a request carrying log lines (the agent's AI diagnostics scan) gets the warnings and errors found in
  them, under the headers "What went wrong:", "Why it matters:" and "Next steps:";
- anything else gets the user's last message back.
"stream": false answers one JSON object; otherwise one JSON object a line, "done": true last. An
unknown model gets the server's error answer.

Usage: llm_standin.py PORT [MODEL ...]   (models default to "llama3.2"; "*" accepts any name)
"""
import json
import re
import sys
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

MODELS = set(sys.argv[2:]) or {"llama3.2"}
LOG_LINE = re.compile(r"^\[(?P<time>[^\]]+)\] (?P<level>Warning|Error|Fatal) (?P<source>\S*): (?P<text>.*)$", re.M)


def now():
    return datetime.now(timezone.utc).isoformat().replace("+00:00", "Z")


def analyse_log(text):
    findings = LOG_LINE.findall(text)
    if not findings:
        return None
    errors = [f for f in findings if f[1] in ("Error", "Fatal")]
    warnings = [f for f in findings if f[1] == "Warning"]
    lines = [f"{level} in {source or 'the agent'}: {message}" for _, level, source, message in findings]
    return ("What went wrong:\n" + "\n".join(lines) + "\n"
            f"Why it matters:\n{len(errors)} error(s) and {len(warnings)} warning(s) were logged; "
            "monitoring data may be missing or out of date while they last.\n"
            "Next steps:\nCheck the settings and the access of the sources named above, then watch the log for new entries.")


def tool_call(tools, user_text):
    function = tools[0]["function"]
    properties = (function.get("parameters") or {}).get("properties") or {}
    arguments = {}
    for name, schema in properties.items():
        kind = schema.get("type")
        arguments[name] = len(user_text) if kind in ("integer", "number") else user_text
    return {"role": "assistant", "content": "", "tool_calls": [{"function": {"name": function["name"], "arguments": arguments}}]}


def answer(request):
    messages = request.get("messages") or []
    last = messages[-1] if messages else {"role": "user", "content": ""}
    if request.get("tools") and last.get("role") == "user":
        return tool_call(request["tools"], last.get("content", ""))
    if last.get("role") == "tool":
        return {"role": "assistant", "content": f"The tool {last.get('tool_name') or ''} returned: {last.get('content', '')}"}
    user_text = "\n".join(m.get("content", "") for m in messages if m.get("role") == "user")
    return {"role": "assistant", "content": analyse_log(user_text) or f"You said: {last.get('content', '')}"}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def send_json(self, status, body, content_type="application/json"):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_POST(self):
        if self.path.rstrip("/") != "/api/chat":
            return self.send_json(404, {"error": "not found"})
        request = json.loads(self.rfile.read(int(self.headers.get("Content-Length") or 0)) or b"{}")
        model = request.get("model") or ""
        if not model:
            return self.send_json(400, {"error": "model is required"})
        if "*" not in MODELS and model not in MODELS and model.split(":")[0] not in MODELS:
            return self.send_json(404, {"error": f'model "{model}" not found, try pulling it first'})

        message = answer(request)
        done = {"model": model, "created_at": now(), "done": True, "done_reason": "stop",
                "total_duration": 1, "load_duration": 1, "prompt_eval_count": len(json.dumps(request.get("messages"))) // 4,
                "prompt_eval_duration": 1, "eval_count": len(message["content"]) // 4 + 1, "eval_duration": 1}
        if request.get("stream") is False:
            return self.send_json(200, dict(done, message=message))

        chunks = [dict(message, content=part) for part in re.findall(r"\S+\s*|\s+", message["content"])] if not message.get("tool_calls") else [message]
        lines = [{"model": model, "created_at": now(), "message": chunk, "done": False} for chunk in chunks]
        lines.append(dict(done, message={"role": "assistant", "content": ""}))
        self.send_response(200)
        self.send_header("Content-Type", "application/x-ndjson")
        self.send_header("Transfer-Encoding", "chunked")
        self.end_headers()
        for line in lines:
            data = (json.dumps(line) + "\n").encode()
            self.wfile.write(f"{len(data):x}\r\n".encode() + data + b"\r\n")
            self.wfile.flush()
        self.wfile.write(b"0\r\n\r\n")

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 11434
    print(f"LLM stand-in listening on http://127.0.0.1:{port}", flush=True)
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
