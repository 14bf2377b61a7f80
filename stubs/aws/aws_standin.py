#!/usr/bin/env python3
"""Stand-in for AWS on this machine: moto's server, plus the operations moto 5.2.1 lacks that the
agent calls, done on moto's own stores:

- SQS StartMessageMoveTask and ListMessageMoveTasks (awsJson 1.0): moves a dead-letter queue's
  messages back to its source queue (or the given destination) and reports the task.
- CloudWatch DescribeAlarmHistory, EnableAlarmActions and DisableAlarmActions (awsJson 1.0): the
  alarm's creation and state changes, and its ActionsEnabled flag.
- Account ListRegions (REST-JSON): the regions of the partition, enabled by default.
- SNS GetTopicAttributes counts a topic's confirmed and pending subscriptions (moto keeps both at 0);
  subscriptions that need no confirmation in AWS (SQS, Lambda, ...) count as confirmed.

Usage: aws_standin.py PORT  (listens on 127.0.0.1). Docker is turned off for Lambda at start, so
functions run in moto's simple backend.
"""
import json
import sys
import time
import uuid
from datetime import datetime, timezone

from botocore.session import Session
from moto.cloudwatch.models import cloudwatch_backends
from moto.core import DEFAULT_ACCOUNT_ID
from moto.moto_server.werkzeug_app import DomainDispatcherApplication, create_backend_app
from moto.sns.models import Topic, sns_backends
from moto.sqs.models import sqs_backends
from werkzeug.serving import make_server
from werkzeug.wrappers import Request, Response

CONFIRMED_BY_SUBSCRIBING = ("http", "https", "email", "email-json")


def count_subscriptions(topic, confirmed):
    backend = sns_backends[topic.account_id][topic.arn.split(":")[3]]
    return sum(1 for s in backend.subscriptions.values()
               if s.topic.arn == topic.arn and (s.confirmed or s.protocol not in CONFIRMED_BY_SUBSCRIBING) == confirmed)


Topic.subscriptions_confimed = property(lambda self: count_subscriptions(self, True), lambda self, value: None)
Topic.subscriptions_pending = property(lambda self: count_subscriptions(self, False), lambda self, value: None)

MOVE_TASKS = {}  # source queue ARN -> list of tasks, newest last


def scope(request):
    """(region, service) of the SigV4 credential scope in the Authorization header."""
    auth = request.headers.get("Authorization", "")
    try:
        parts = auth.split("Credential=")[1].split(",")[0].split("/")
        return parts[2], parts[3]
    except IndexError:
        return "us-east-1", ""


def account_of(request):
    return request.headers.get("x-moto-account-id", DEFAULT_ACCOUNT_ID)


def json_response(body, status=200, content_type="application/x-amz-json-1.0"):
    return Response(json.dumps(body), status=status, content_type=content_type,
                    headers={"x-amzn-RequestId": str(uuid.uuid4())})


def error(code, message, status=400):
    return json_response({"__type": code, "message": message}, status)


def epoch(value):
    if isinstance(value, str):
        value = datetime.fromisoformat(value.replace("Z", "+00:00"))
    if value.tzinfo is None:
        value = value.replace(tzinfo=timezone.utc)
    return value.timestamp()


def queue_by_arn(backend, arn):
    return next((q for q in backend.queues.values() if q.queue_arn == arn), None)


def start_message_move_task(request, body):
    region, _ = scope(request)
    backend = sqs_backends[account_of(request)][region]
    source = queue_by_arn(backend, body.get("SourceArn", ""))
    if source is None:
        return error("AWS.SimpleQueueService.NonExistentQueue", "The source queue does not exist.")
    destination_arn = body.get("DestinationArn")
    if destination_arn:
        destination = queue_by_arn(backend, destination_arn)
    else:
        destination = next((q for q in backend.queues.values()
                            if q.redrive_policy and q.redrive_policy.get("deadLetterTargetArn") == source.queue_arn), None)
    if destination is None:
        return error("InvalidParameterValue", "The source queue is no dead-letter queue of any queue, and no destination was given.")

    messages = list(source._messages)
    with source._messages_lock:
        source._messages.clear()
    for message in messages:
        backend.send_message(destination.name, message.body, message_attributes=message.message_attributes,
                             group_id=message.group_id, deduplication_id=message.deduplication_id, validate_group_id=False)

    handle = str(uuid.uuid4())
    MOVE_TASKS.setdefault(source.queue_arn, []).append({
        "TaskHandle": handle,
        "Status": "COMPLETED",
        "SourceArn": source.queue_arn,
        "DestinationArn": destination_arn or "",
        "ApproximateNumberOfMessagesMoved": len(messages),
        "ApproximateNumberOfMessagesToMove": len(messages),
        "StartedTimestamp": int(time.time() * 1000),
    })
    return json_response({"TaskHandle": handle})


def list_message_move_tasks(request, body):
    tasks = list(reversed(MOVE_TASKS.get(body.get("SourceArn", ""), [])))
    return json_response({"Results": tasks[: int(body.get("MaxResults") or 1)]})


def alarms_of(request):
    region, _ = scope(request)
    return cloudwatch_backends[account_of(request)][region].alarms


def describe_alarm_history(request, body):
    alarms = alarms_of(request)
    names = [body["AlarmName"]] if body.get("AlarmName") else list(alarms)
    items = []
    for name in names:
        alarm = alarms.get(name)
        if alarm is None:
            continue
        states = [(entry[3], entry[4]) for entry in alarm.history] + [(alarm.state_value, alarm.state_updated_timestamp)]
        items.append({"AlarmName": name, "AlarmType": "MetricAlarm", "Timestamp": epoch(states[0][1]),
                      "HistoryItemType": "ConfigurationUpdate", "HistorySummary": f'Alarm "{name}" created'})
        for (old, _), (new, at) in zip(states, states[1:]):
            items.append({"AlarmName": name, "AlarmType": "MetricAlarm", "Timestamp": epoch(at),
                          "HistoryItemType": "StateUpdate", "HistorySummary": f"Alarm updated from {old} to {new}"})
    items.sort(key=lambda item: item["Timestamp"], reverse=body.get("ScanBy") != "TimestampAscending")
    start = int(body.get("NextToken") or 0)
    size = int(body.get("MaxRecords") or 100)
    page = {"AlarmHistoryItems": items[start:start + size]}
    if start + size < len(items):
        page["NextToken"] = str(start + size)
    return json_response(page)


def set_alarm_actions(request, body, enabled):
    alarms = alarms_of(request)
    for name in body.get("AlarmNames", []):
        if name in alarms:
            alarms[name].actions_enabled = enabled
    return json_response({})


def list_regions(request, body):
    session = Session()
    regions = sorted(session.get_available_regions("ec2"))
    wanted = body.get("RegionOptStatusContains") or []
    result = [{"RegionName": name, "RegionOptStatus": "ENABLED_BY_DEFAULT"} for name in regions
              if not wanted or "ENABLED_BY_DEFAULT" in wanted]
    return json_response(result and {"Regions": result} or {"Regions": []}, content_type="application/json")


JSON_OPERATIONS = {
    "AmazonSQS.StartMessageMoveTask": start_message_move_task,
    "AmazonSQS.ListMessageMoveTasks": list_message_move_tasks,
    "GraniteServiceVersion20100801.DescribeAlarmHistory": describe_alarm_history,
    "GraniteServiceVersion20100801.EnableAlarmActions": lambda r, b: set_alarm_actions(r, b, True),
    "GraniteServiceVersion20100801.DisableAlarmActions": lambda r, b: set_alarm_actions(r, b, False),
}


class StandIn:
    """Answers the added operations and hands every other request to moto."""

    def __init__(self, moto_app):
        self.moto_app = moto_app

    def __call__(self, environ, start_response):
        request = Request(environ)
        target = request.headers.get("X-Amz-Target", "")
        handler = JSON_OPERATIONS.get(target)
        if handler is None and request.method == "POST" and request.path == "/listRegions" and scope(request)[1] == "account":
            handler = list_regions
        if handler is None:
            return self.moto_app(environ, start_response)
        body = json.loads(request.get_data(as_text=True) or "{}")
        return handler(request, body)(environ, start_response)


def main():
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 5000
    app = StandIn(DomainDispatcherApplication(create_backend_app))
    server = make_server("127.0.0.1", port, app, threaded=True)
    # Lambda functions run in moto's simple backend: there is no Docker engine here.
    from werkzeug.test import Client
    Client(app).post("/moto-api/config", data=json.dumps({"lambda": {"use_docker": False}}), content_type="application/json")
    print(f"AWS stand-in listening on http://127.0.0.1:{port}", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
